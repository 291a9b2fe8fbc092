/*
 * Declares WinSpool wrappers that return lists of ports, printers and monitors, plus opening and
 * querying a printer.
 */
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Domain.ExternalServices.WinSpool;

public interface IWinSpoolAdapter
{
    List<PORT_INFO_2> EnumPorts();

    List<PRINTER_INFO_2> EnumPrinters(PRINTER_ENUM Flags, string Name = null);

    List<MONITOR_INFO_2>  EnumMonitors();

    bool OpenPrinter(string printerName, out SafeHPRINTER phPrinter, PRINTER_DEFAULTS pDefault);

    /// <summary>
    /// Expects the handle that OpenPrinter produces, so OpenPrinter must succeed first.
    /// </summary>
    PRINTER_INFO_2 GetPrinter(SafeHPRINTER phPrinter);
}
