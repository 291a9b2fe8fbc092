/*
 * Thin wrapper over the Vanara spooler enumeration calls that lets callers use the interface
 * instead. Each method queries the local machine (null server name) and materializes the result as
 * a List. EnumPrinters passes its flags and name through.
 */
using CalleNix.Domain.ExternalServices.WinSpool;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public class WinSpoolAdapter : IWinSpoolAdapter
{
    public List<MONITOR_INFO_2> EnumMonitors()
    {
        return Vanara.PInvoke.WinSpool.EnumMonitors<MONITOR_INFO_2>(null).ToList();
    }

    public List<PORT_INFO_2> EnumPorts()
    {
        return Vanara.PInvoke.WinSpool.EnumPorts<PORT_INFO_2>(null).ToList();
    }

    public List<PRINTER_INFO_2> EnumPrinters(PRINTER_ENUM Flags, string? Name)
    {
        return Vanara.PInvoke.WinSpool.EnumPrinters<PRINTER_INFO_2>(Flags, Name).ToList();
    }

}
