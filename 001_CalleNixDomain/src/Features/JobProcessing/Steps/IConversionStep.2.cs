/*
 * Declares an async step that returns no value and takes a print job and a cancellation token.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IConversionStep
{
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
