/*
 * Declares a synchronous audit action that takes one print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Auditing;

public interface IAuditing
{
    void AuditJob(PrintJob job);
}
