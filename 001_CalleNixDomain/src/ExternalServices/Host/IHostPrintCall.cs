/*
 * Sends a print job to the host and asks the host for that job's cost, both asynchronously.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.Host
{
    public interface IHostPrintCall
    {
        Task<HostPrintResult> PrintCall(PrintJob job, CancellationToken cToken);
        Task<HostJobCostInfo> GetJobCost(PrintJob job, CancellationToken cToken);
    }
}
