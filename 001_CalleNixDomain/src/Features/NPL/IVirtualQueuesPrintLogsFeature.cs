/*
 * Declares async creation of print logs from a list of billing jobs.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NPL;

public interface IVirtualQueuesPrintLogsFeature
{
    Task CreateVirtualQueuesPrintLogs(List<PrintJob> billings, CancellationToken cToken);
}
