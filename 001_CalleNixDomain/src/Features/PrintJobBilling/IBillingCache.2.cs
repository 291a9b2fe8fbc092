/*
 * Declares a store of jobs that saves a PrintJob and reads or removes entries by job id string.
 */
using CalleNix.Domain.Models;
namespace CalleNix.Domain.Features.PrintJobBilling;

public interface IBillingCache 
{
    void Save(PrintJob billing);

    PrintJob? GetCache(string jobId);

    void Remove(string jobId);

    void DoCleanup();
}
