/*
 * Declares configuring a printer by name, changing its port, and checking a PRINTER_INFO_2 for
 * whether configuration is needed.
 */
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Domain.ExternalServices.WinSpool;

public interface IWinPrinterManager
{
    void ConfigurePrinter(string printerName);

    void ChangePort(string printerName, string newPort);

    bool VerifyIfConfigurationIsNeeded(PRINTER_INFO_2 printer);
}
