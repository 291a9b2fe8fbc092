/*
 * Declares async listing of local printers that passes each found printer to a callback instead of
 * returning a list.
 */
using CalleNix.Domain.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public interface IPrinterLister
{
    Task ListLocalPrinters(Action<EnumeratedPrinter> onFound, CancellationToken cToken);
    /// <summary>
    /// Follows the try pattern with an out result; its port and monitor lists use the element types
    /// that IWinSpoolAdapter's EnumPorts and EnumMonitors return.
    /// </summary>
    bool TryLoadPrinter(Vanara.PInvoke.WinSpool.PRINTER_INFO_2 printer, List<Vanara.PInvoke.WinSpool.PORT_INFO_2> localPorts, List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> monitors, out EnumeratedPrinter result);
}
