using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

/// <summary>
/// Job cups processor post working.
/// Has things to do after job processing.
/// </summary>
public interface ICupsJobPostProcess
{
    /// <summary>
    /// Post routine.
    /// </summary>
    /// <param name="printJob">Print job being processed.</param>
    /// <param name="jobResult">Job processing result information.</param>
    /// <param name="cToken">Cancellation token.</param>
    void PostProcess(PrintJob printJob, JobResult jobResult,
        CancellationToken cToken);

    /// <summary>
    /// Post process after a locally held job processing hapenned.
    /// </summary>
    /// <param name="printJob">Print job.</param>
    /// <param name="input">Releaser input.</param>
    /// <param name="jobResult">Job result.</param>
    /// <param name="cToken">Cancellation token.</param>
    void PostProcessReleasedJob(PrintJob printJob,
        ReleaseJobApiInput input, JobResult jobResult, CancellationToken cToken);
}
