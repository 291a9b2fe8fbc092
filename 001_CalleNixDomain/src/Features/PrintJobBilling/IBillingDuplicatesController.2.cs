/*
 * Declares a boolean duplicate check on a job id string.
 */
namespace CalleNix.Domain.Features.PrintJobBilling;

public interface IBillingDuplicatesController
{
    bool IsDuplicated(string jobId);
}
