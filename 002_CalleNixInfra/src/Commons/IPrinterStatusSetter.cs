/*
 * Declares setting a named printer's state with a WinSpool PRINTER_CONTROL code.
 */
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.Commons;

public interface IPrinterStatusSetter
{
    public bool SetStatus(string printerName, PRINTER_CONTROL controlCode);
}
