/*
 * Applies configuration to a printer and switches a named printer to another port.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons
{
    public interface IWinPrinterManager
    {
        void ConfigurePrinter(PrinterInfo printerInfo);
        void ChangePort(string printerName, string newPort);
    }
}
