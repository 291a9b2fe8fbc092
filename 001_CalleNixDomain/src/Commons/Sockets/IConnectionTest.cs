/*
 * Tests whether a printer connection succeeds within a timeout, honoring cancellation.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Sockets
{
    public interface IConnectionTest
    {
        bool TestPrinterConnection(PrinterInfo printer, TimeSpan timeout, CancellationToken cToken);
    }

}
