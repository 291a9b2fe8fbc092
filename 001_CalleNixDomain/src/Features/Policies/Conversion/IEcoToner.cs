using CalleNix.Domain.Models;


namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Economy toner converter feature.
/// </summary>
public interface IEcoToner
{
    /// <summary>
    /// main method
    /// </summary>
    /// <param name="printJob">PrintJob</param>
    /// <param name="cancellationToken">Cancellation token</param>
    void ProcessEconomy(PrintJob printJob, CancellationToken cancellationToken);
}
