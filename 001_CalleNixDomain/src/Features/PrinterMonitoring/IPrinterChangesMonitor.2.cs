/*
 * Declares an async start of monitoring that takes only a cancellation token.
 */
namespace CalleNix.Domain.Features.PrinterMonitoring;

public interface IPrinterChangesMonitor
{
    Task StartMonitoring(CancellationToken cToken);
}
