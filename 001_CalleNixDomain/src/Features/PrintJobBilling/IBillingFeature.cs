using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling;

/// <summary>
/// Writes billings at the end of the job, is busy sending to host, show errors,
/// cancel or any other host action.
/// </summary>
public interface IBillingFeature
{
    /// <summary>
    /// Write billing for a job billing.
    /// </summary>
    void DoBilling(PrintJob printJob);

    /// <summary>
    /// Confirm billing for a specific job, when it is sent to host (synchronized).
    /// </summary>
    bool ConfirmBilling(string jobId);
}
