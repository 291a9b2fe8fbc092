using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint;

/// <summary>
/// Handles a delete request for a job that is held locally.
/// </summary>
public interface IDeletedLocalJobProcessor
{
    /// <summary>
    /// Executes the delete local job processing routine.
    /// </summary>
    Task Process(DeleteJobApiInput input, CancellationToken cToken);
}
