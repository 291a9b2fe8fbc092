/*
 * Declares one async execution step that takes a print job.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Contingency;

public interface IReleaserContingency
{
    Task Execute(PrintJob job, CancellationToken cToken);
}
