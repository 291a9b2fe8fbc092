/*
 * Declares async cancellation by job id and printed page count; doBilling and skipRevertQuotas
 * both default to false.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing;

public interface IJobCancel
{
    Task CancelJobProcess(string jobId, uint printedPages, CancellationToken cToken, bool doBilling = false, bool skipRevertQuotas = false);
}
