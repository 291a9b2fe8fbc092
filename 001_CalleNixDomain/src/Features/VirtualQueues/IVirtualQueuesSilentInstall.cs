/*
 * Declares a cancellable asynchronous load from a silent install file for virtual queues.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.VirtualQueues;

public interface IVirtualQueuesSilentInstall
{
    Task LoadFromSilentInstallFile(CancellationToken cToken);
}
