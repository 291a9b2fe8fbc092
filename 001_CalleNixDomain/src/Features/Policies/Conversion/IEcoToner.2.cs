/*
 * Declares synchronous economy processing of a job that takes a cancellation token.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

public interface IEcoToner
{
    void ProcessEconomy(PrintJob printJob, CancellationToken cancellationToken);
}
