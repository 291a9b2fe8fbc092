/*
 * Declares an async display of a job's cost information, with no result.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IReleaserCostPopUp
{
    Task Show(PrintJob job, HostJobCostInfo costInfo, CancellationToken cToken);
}
