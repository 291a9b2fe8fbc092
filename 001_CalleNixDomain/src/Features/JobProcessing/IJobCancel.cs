/*
 * Cancels a job's processing given its printed page count; billing is off unless doBilling is
 * true.
 */
namespace CalleNix.Domain.Features.JobProcessing;
public interface IJobCancel
{
    Task CancelJobProcess(string jobId, uint printedPages, CancellationToken cToken, bool doBilling = false);
}
