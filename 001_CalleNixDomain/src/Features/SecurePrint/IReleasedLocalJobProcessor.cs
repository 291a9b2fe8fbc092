using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint;

/// <summary>
/// Runs a locally held job once a release request for it arrives.
/// </summary>
public interface IReleasedLocalJobProcessor
{
    /// <summary>
    /// Executes the released local job processing routine.
    /// </summary>
    Task Process(ReleaseJobApiInput input, CancellationToken cToken);
}
