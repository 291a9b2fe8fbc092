using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Everything to do after job print processing to the os handler.
/// </summary>
public interface IPostProcessStep
{
    /// <summary>
    /// Post process a normal print job in the queue.
    /// </summary>
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
