/*
 * Declares a cancellable asynchronous sync that works on a caller-supplied list of enumerated
 * printers, unlike the full sync.
 */
using CalleNix.Domain.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;
public interface IPartialPrinterSync
{
    Task PartialSync(List<EnumeratedPrinter> printers, CancellationToken cToken);
}
