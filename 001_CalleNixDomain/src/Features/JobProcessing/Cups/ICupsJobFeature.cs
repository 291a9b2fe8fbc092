using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

/// <summary>
/// Main cups job processor flow handler.
/// </summary>
public interface ICupsJobFeature
{
    /// <summary>
    /// On a shared printer queue, will process the regular job process
    /// through the job service.
    /// </summary>
    Task<JobResult> ProcessJob(PrintJob printJob, CancellationToken cToken);

    /// <summary>
    /// Processes a job previously held locally that is now being released
    /// from the main release object.
    /// </summary>
    Task<JobResult> ProcessReleasedJob(PrintJob printJob, ReleaseJobApiInput input, CancellationToken cToken);
}
