/*
 * Installs the print processor on all printers, with cancellation support.
 */
namespace CalleNix.Infra.ExternalServices.WinSpool.PrintProcessors;

public interface IWinPrintProcessorInstaller
{
    Task InstallOnAllPrinters(CancellationToken cToken);
}
