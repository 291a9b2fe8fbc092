/*
 * Declares billing a job and a boolean confirmation by job id.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling;

public interface IBillingFeature
{
    void DoBilling(PrintJob printJob);
    bool ConfirmBilling(string jobId);
}
