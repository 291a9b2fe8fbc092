using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

/// <summary>
/// Events to process before we start processing the job.
/// </summary>
public interface ICupsJobPreProcess
{
    /// <summary>
    /// Process something before running the usual work.
    /// </summary>
    void PreProcess(PrintJob printJob);
}
