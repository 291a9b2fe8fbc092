/*
 * Declares a cancellable asynchronous printer sync that takes only a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;


public interface ITimeUpdatePrintersSync
{
    Task Sync(CancellationToken cToken);
}
