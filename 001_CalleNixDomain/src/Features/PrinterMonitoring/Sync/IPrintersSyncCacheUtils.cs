/*
 * Declares a cancellable rebuild of the printer caches, using a printer device repository that the
 * caller passes in on each call.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

using CalleNix.Domain.Commons.Database.Repositories;
public interface IPrintersSyncCacheUtils
{
    Task RecreateCaches(IPrinterDeviceEntityRepository repo, CancellationToken cToken);
}
