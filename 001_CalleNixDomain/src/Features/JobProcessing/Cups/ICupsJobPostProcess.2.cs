/*
 * Declares synchronous post-processing of a job together with its JobResult.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;
namespace CalleNix.Domain.Features.JobProcessing.Cups;


public interface ICupsJobPostProcess
{
    void PostProcess(PrintJob printJob, JobResult jobResult, CancellationToken cToken);
    /// <summary>
    /// This variant also takes the release input that belongs to the job.
    /// </summary>
    void PostProcessReleasedJob(PrintJob printJob, ReleaseJobApiInput input, JobResult jobResult, CancellationToken cToken);
}
