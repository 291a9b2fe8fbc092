/*
 * Handles orphaned virtual queues, using the full list of printer names.
 */
namespace CalleNix.Domain.Commons.Services;

using System.Threading;
using System.Threading.Tasks;

public interface IOrphanedVirtualQueuesService
{
    Task HandleOrphanedQueues(List<string> allPrinterNames, CancellationToken cToken);
}
