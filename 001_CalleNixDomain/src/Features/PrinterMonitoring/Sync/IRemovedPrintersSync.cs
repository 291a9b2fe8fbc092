/*
 * Declares a cancellable asynchronous removal step that receives the removed printers as a list of
 * strings.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public interface IRemovedPrintersSync
{
    Task RemovePrinter(List<string> removedPrinters, CancellationToken cToken);
}
