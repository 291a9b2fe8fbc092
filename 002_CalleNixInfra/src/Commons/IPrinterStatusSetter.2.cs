/*
 * Contract for sending a spooler control code to a named printer.
 */
using Vanara.PInvoke;

namespace CalleNix.Infra.Commons;

public interface IPrinterStatusSetter
{
    bool SetStatus(string printerName, WinSpool.PRINTER_CONTROL controlCode);
}
