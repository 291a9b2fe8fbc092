/*
 * Lists spooler ports, printers (filtered by enum flags and name) and port monitors as Vanara
 * WinSpool structures.
 */
namespace CalleNix.Domain.ExternalServices.WinSpool
{
    public interface IWinSpoolAdapter
    {
        List<Vanara.PInvoke.WinSpool.PORT_INFO_2> EnumPorts();
        List<Vanara.PInvoke.WinSpool.PRINTER_INFO_2> EnumPrinters(Vanara.PInvoke.WinSpool.PRINTER_ENUM Flags, string Name);
        List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> EnumMonitors();
    }
}
