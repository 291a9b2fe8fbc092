/*
 * Declares async print and cost calls for one job, each returning a nullable result.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.Host;

public interface IHostPrintCall
{
    Task<HostPrintResult?> PrintCall(PrintJob job, CancellationToken cToken);

    Task<HostJobCostInfo?> GetJobCost(PrintJob job, CancellationToken cToken);
}
