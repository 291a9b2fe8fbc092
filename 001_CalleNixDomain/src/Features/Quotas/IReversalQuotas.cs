using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Quotas;

/// <summary>
/// Firewall removal logic to restore quotas that would not be printed due to an error ocurrence.
/// </summary>
public interface IReversalQuotas
{
    /// <summary>
    /// Return quotas that were not printed due to an error ocurrence.
    /// </summary>
    /// <param name="printedPages">Pages printed</param>
    /// <param name="job">Job to print</param>
    /// <param name="cToken">Cancellation token</param>
    Task<PrintJob> ReturnQuotas(uint printedPages, PrintJob job, CancellationToken cToken);
}
