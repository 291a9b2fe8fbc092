namespace CalleNix.Domain.Features.PrintJobBilling;

/// <summary>
/// Manages the billing duplicates on execution.
/// Checks if it is duplicated and decides if we should still bill it or not.
/// </summary>
public interface IBillingDuplicatesController
{
    /// <summary>
    /// Has a billing with the given information been already processed?
    /// </summary>
    /// <param name="jobId"></param>
    /// <returns></returns>
    bool IsDuplicated(string jobId);
}
