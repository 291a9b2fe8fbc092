/*
 * Points a local printer at a given network address for releasing a job, by swapping its port for
 * a temporary TCP/IP port. FixNetworkPort finds the job's printer among the local spooler printers
 * and resolves its current address through IPortUtils. It compares that address with the resolved
 * new address. If they differ, it creates a port named by a new GUID on the new address, switches
 * the printer to that port, and returns a WinTemporaryTcpipPort holding the printer name, the
 * temporary port name and the original port string.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Models;
using CalleNix.Infra.Native.PortManager;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;
public class WinNetworkPortFix : INetworkPortFix
{
    private readonly IPortUtils portUtils;
    private readonly IWinSpoolAdapter winSpool;
    private readonly IPortManagerNative portManagerNative;
    private readonly IWinPrinterManager winPrinterManager;
    private readonly INetworkHelper networkHelper;

    public WinNetworkPortFix(IPortUtils portUtils, IWinSpoolAdapter winSpool, IPortManagerNative portManagerNative, IWinPrinterManager winPrinterManager, INetworkHelper networkHelper)
    {
        this.portUtils = portUtils;
        this.winSpool = winSpool;
        this.portManagerNative = portManagerNative;
        this.winPrinterManager = winPrinterManager;
        this.networkHelper = networkHelper;
    }

    /// <summary>
    /// Returns null when the printer already uses the resolved address, so callers must check for
    /// null before disposing. Both failure paths throw OfflineLocalSecurePrintException before
    /// ChangePort runs, so a missing printer or a failed port creation leaves the printer's port
    /// unchanged.
    /// </summary>
    public IDisposable FixNetworkPort(PrintJob job, string newAddress)
    {
        // Only local printers are enumerated, and the name match uses ordinal ==, so a name that
        // differs only in case is treated as missing.
        IEnumerable<PRINTER_INFO_2> printersFound = winSpool.EnumPrinters(PRINTER_ENUM.PRINTER_ENUM_LOCAL, null)
            .Where(p => p.pPrinterName == job.PrinterInfo.PrinterName);
        if (!printersFound.Any())
        {
            Log.Debug("Can not release print job {0}: The printer {1} does not exists", job.JobId, job.PrinterInfo.PrinterName);
            throw new OfflineLocalSecurePrintException("Printer does not exists");
        }
        List<PORT_INFO_2> localPorts = winSpool.EnumPorts();
        PRINTER_INFO_2 jobPrinter = printersFound.First();
        List<MONITOR_INFO_2> localMonitors = winSpool.EnumMonitors();

        // pPortName may hold a comma-separated list of ports. Each entry is checked in order, and
        // the result is null when none yields an address.
        TcpIpPrinterPort? printerTcpIpPort = portUtils.GetTcpIpPrinterPort([.. jobPrinter.pPortName.Split(",")], localPorts, localMonitors);

        string newAddressResolved = networkHelper.GetIPAddress(newAddress);
        if (printerTcpIpPort != null && printerTcpIpPort.Ip == newAddressResolved)
        {
            return null!;
        }
        Log.Debug("Printer {0} is pointing to the wrong IP address. A temporary TCP/IP port with the right address({1}) will be created", job.PrinterInfo.PrinterName, newAddress);

        // A fresh GUID string gives a port name that will not clash with the printer's existing
        // port names.
        string temporaryPortName = Guid.NewGuid().ToString();
        if (!portManagerNative.AddPrinterPort(temporaryPortName, newAddressResolved))
        {
            Log.Error("Failed to create temporary TCP/IP port: {0}", temporaryPortName);
            throw new OfflineLocalSecurePrintException("Failed to release job in the right network printer");
        }
        winPrinterManager.ChangePort(jobPrinter.pPrinterName, temporaryPortName);

        // The original pPortName is passed unchanged, including every comma-separated entry.
        return new WinTemporaryTcpipPort(portManagerNative, winPrinterManager, jobPrinter.pPrinterName, temporaryPortName, jobPrinter.pPortName);

    }
}
