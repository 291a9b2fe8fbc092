/*
 * Makes a local printer send to a given address for the length of one release. It finds the
 * printer by the job's printer name and resolves its current TCP/IP address from its ports. When
 * that address differs from the IP resolved for newAddress, it creates a GUID-named port at the
 * new IP and moves the printer onto it. The returned disposable carries the printer name, the
 * temporary port and the original port list, and the result is null when no change was needed. A
 * missing printer or a failed port creation throws OfflineLocalSecurePrintException.
 */
using Newtonsoft.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.WinSpool;
using IPortUtils = CalleNix.Domain.Commons.IPortUtils;
using IWinPrinterManager = CalleNix.Domain.Commons.IWinPrinterManager;
using CalleNix.Domain.Models;
using CalleNix.Infra.Native.PortManager;
using Serilog;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public class WinNetworkPortFix : INetworkPortFix
{
    private readonly IPortUtils portUtils;
    private readonly IWinSpoolAdapter winSpool;
    private readonly IPortManagerNative portManagerNative;
    private readonly IWinPrinterManager winPrinterManager;
    private readonly INetworkHelper networkHelper;

    public WinNetworkPortFix(
        IPortUtils portUtils, 
        IWinSpoolAdapter winSpool, 
        IPortManagerNative portManagerNative, 
        IWinPrinterManager winPrinterManager,
        INetworkHelper networkHelper
        )
    {
        this.portUtils = portUtils;
        this.winSpool = winSpool;
        this.portManagerNative = portManagerNative;
        this.winPrinterManager = winPrinterManager;
        this.networkHelper = networkHelper;
    }

    public IDisposable FixNetworkPort(PrintJob job, string newAddress)
    {
        // The printer name is matched with ordinary case-sensitive string equality.
        var printers = winSpool.EnumPrinters(PRINTER_ENUM.PRINTER_ENUM_LOCAL).Where(p => p.pPrinterName == job.PrinterInfo.PrinterName);

        if (!printers.Any())
        {
            Log.Debug("Can not release print job {0}: The printer {1} does not exists", job.JobId, job.PrinterInfo.PrinterName);
            throw new OfflineLocalSecurePrintException("Printer does not exists");
        }

        var localPorts = winSpool.EnumPorts();
        var printer = printers.First();
        var monitors = winSpool.EnumMonitors();
        // A printer can list several ports separated by commas, so "P1,P2" gives two names to
        // search.
        var printerPorts = printer.pPortName.Split(",").ToList();
        var tcpIpPort = portUtils.GetTcpIpPrinterPort(printerPorts, localPorts, monitors);
        // The new address is reduced to an IP so that it compares like-for-like with the IP read
        // from the printer's port.
        var newIp = networkHelper.GetIPAddress(newAddress);

        // When no TCP/IP port resolves, tcpIpPort is null and a temporary port is always created.
        if (tcpIpPort is not null && tcpIpPort.Ip == newIp)
        {
            return null;
        }
        
        Log.Debug("Printer {0} is pointing to the wrong IP address. A temporary TCP/IP port with the right address({1}) will be created", job.PrinterInfo.PrinterName, newAddress);
        // A new GUID gives every call a fresh port name.
        var temporaryPortName = Guid.NewGuid().ToString();

        if (!portManagerNative.AddPrinterPort(temporaryPortName, newIp))
        {
            Log.Error("Failed to create temporary TCP/IP port: {0}", temporaryPortName);
            throw new OfflineLocalSecurePrintException("Failed to release job in the right network printer");
        }

        // The printer is switched only after the port exists. The original comma-separated port
        // list is passed on as printer.pPortName so it can be put back.
        winPrinterManager.ChangePort(printer.pPrinterName, temporaryPortName);

        return new WinTemporaryTcpipPort(portManagerNative, winPrinterManager, printer.pPrinterName, temporaryPortName, printer.pPortName);
    }
}
