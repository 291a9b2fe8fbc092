/*
 * A thin adapter that exposes the Vanara spooler calls behind IWinSpoolAdapter and turns the
 * enumerations into lists. Every member forwards directly to the matching WinSpool function and
 * adds no logic of its own.
 */
using CalleNix.Domain.ExternalServices.WinSpool;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinSpoolAdapter : IWinSpoolAdapter
    {
        /// <summary>
        /// Passing null as the server name queries the local machine.
        /// </summary>
        public List<MONITOR_INFO_2> EnumMonitors() => EnumMonitors<MONITOR_INFO_2>(null).ToList();

        public List<PORT_INFO_2> EnumPorts() => EnumPorts<PORT_INFO_2>(null).ToList();

        /// <summary>
        /// The flags and name go straight to EnumPrinters, and the result is copied into a List.
        /// </summary>
        public List<PRINTER_INFO_2> EnumPrinters(PRINTER_ENUM Flags, string? Name) => EnumPrinters<PRINTER_INFO_2>(Flags, Name).ToList();
        
        public PRINTER_INFO_2 GetPrinter(SafeHPRINTER phPrinter) => GetPrinter<PRINTER_INFO_2>(phPrinter);
        
        public bool OpenPrinter(string printerName, out SafeHPRINTER hPrinter, PRINTER_DEFAULTS defaults) => Vanara.PInvoke.WinSpool.OpenPrinter(printerName, out hPrinter, defaults);
    }
}
