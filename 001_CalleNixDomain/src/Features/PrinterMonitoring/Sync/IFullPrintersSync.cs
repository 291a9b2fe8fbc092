/*
 * Declares a cancellable asynchronous full printer sync that takes no input besides the
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public interface IFullPrintersSync
{
    Task FullSync(CancellationToken cToken);
}
