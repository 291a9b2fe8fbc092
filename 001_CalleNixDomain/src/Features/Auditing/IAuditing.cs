/*
 * Performs auditing for a single print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Auditing
{
    public interface IAuditing
    {
        void AuditJob(PrintJob job);
    }
}
