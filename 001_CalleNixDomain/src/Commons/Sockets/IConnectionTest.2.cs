/*
 * Declares a boolean printer connection check bounded by a caller-given timeout and a cancellation
 * token.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Sockets;

public interface IConnectionTest
{
    bool TestPrinterConnection(PrinterInfo printer, TimeSpan timeout, CancellationToken cToken);
}
