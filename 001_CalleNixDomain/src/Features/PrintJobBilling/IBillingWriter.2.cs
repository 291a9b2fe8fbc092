/*
 * Declares synchronous writing of one billing PrintJob.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling;

public interface IBillingWriter
{
    void WriteBilling(PrintJob billing);
}
