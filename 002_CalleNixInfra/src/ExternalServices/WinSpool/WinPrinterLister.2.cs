/*
 * Enumerates local Windows printers and reports each one as an EnumeratedPrinter through a
 * callback. ListLocalPrinters holds a static semaphore, so only one listing runs at a time across
 * all instances. It reads ports, monitors and the default spool directory once, then loads
 * printers in parallel, which means onFound can run on several threads at once. A printer counts
 * as Network when one of its ports resolves to an IP and as Local otherwise. Errors loading a
 * single printer are logged and that printer is skipped, while errors in the listing itself are
 * logged and rethrown.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.ExternalServices.WinSpool;
using IPortUtils = CalleNix.Domain.Commons.IPortUtils;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;
public class WinPrinterLister : IPrinterLister
{
    /// <summary>
    /// The semaphore is static, with one slot, so it is shared by every instance of this class.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    private readonly IPortUtils portUtils;
    private readonly IWinSpoolAdapter winSpool;
    private readonly ISpoolDirUtils spoolDirUtils;
    private readonly IWinPrinterRegistry winPrinterRegistry;
    private readonly INetworkHelper networkHelper;

    /// <summary>
    /// This stays empty until ListLocalPrinters sets it, so calling TryLoadPrinter directly before
    /// then passes an empty default to GetPrinterSpoolDir.
    /// </summary>
    private string defaultSpoolDir = string.Empty;


    public WinPrinterLister(IPortUtils portUtils, IWinSpoolAdapter winSpool, ISpoolDirUtils spoolDirUtils, IWinPrinterRegistry winPrinterRegistry, INetworkHelper networkHelper)
    {
        this.portUtils = portUtils;
        this.winSpool = winSpool;
        this.spoolDirUtils = spoolDirUtils;
        this.winPrinterRegistry = winPrinterRegistry;
        this.networkHelper = networkHelper;
    }

    public async Task ListLocalPrinters(Action<EnumeratedPrinter> onFound, CancellationToken cToken)
    {
        // If the wait is cancelled it throws before the try block, so Release is correctly skipped
        // for a slot that was never taken.
        await semaphore.WaitAsync(cToken);
        try
        {
            var localPorts = winSpool.EnumPorts();
            var monitors = winSpool.EnumMonitors();
            defaultSpoolDir = spoolDirUtils.GetDefaultSpoolDir();

            // The ports, monitors and spool directory read above are shared read-only by every
            // parallel iteration.
            await Parallel.ForEachAsync(winSpool.EnumPrinters(PRINTER_ENUM.PRINTER_ENUM_LOCAL), async (printer, tkn) =>
            {
                // Printers that fail to load are left out of the callback.
                if (TryLoadPrinter(printer, localPorts, monitors, out var result) && result is not null)
                {
                    onFound(result);
                }
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while listing Windows printers");
            throw;
        }
        finally
        {
            semaphore.Release();
        }
    }

    public bool TryLoadPrinter(PRINTER_INFO_2 printer, List<PORT_INFO_2> localPorts, List<MONITOR_INFO_2> monitors, out EnumeratedPrinter? result)
    {
        try
        {
            LoadPrinterNetworkAddress(printer, localPorts, monitors, out var networkAddress, out var printerType);
            result = new EnumeratedPrinter()
            {
                Name = printer.pPrinterName,
                Driver = printer.pDriverName,
                Ports = printer.pPortName.Split(",").ToList(),
                ShareName = printer.pShareName ?? string.Empty,
                SpoolDir = spoolDirUtils.GetPrinterSpoolDir(printer.pPrinterName, defaultSpoolDir),
                SeparatorFile = winPrinterRegistry.GetSeparatorFile(printer.pPrinterName),
                Type = printerType,
                NetworkAddress = networkAddress,
                CupsQueueSettings = new CupsLocalQueueSettings(),
                CheckSum = printer.GetCheckSum(),
                Manufacturer = null,
                Model = null,
                SerialNumber = null,
            };

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error loading Windows printer {0}", printer.pPrinterName);
        }

        // Reaching here means the catch ran, so no partly built record is returned.
        result = null;
        return false;
    }

    private void LoadPrinterNetworkAddress(PRINTER_INFO_2 printer, List<PORT_INFO_2> localPorts, List<MONITOR_INFO_2> monitors, out string? networkAddress, out PrinterType printerType)
    {
        networkAddress = null;

        var printerPorts = printer.pPortName.Split(",").ToList();
        var printerPort = portUtils.GetTcpIpPrinterPort(printerPorts, localPorts, monitors);

        if (printerPort is not null && !string.IsNullOrWhiteSpace(printerPort.Ip))
        {
            networkAddress = printerPort.Ip;
            printerType = PrinterType.Network;

            // An address containing a colon is treated as IPv6 and converted, so "fe80::1" goes to
            // GetIpv4ByIpv6, while a dotted IPv4 address is kept as it is.
            if (networkAddress.Contains(":"))
            {
                networkAddress = networkHelper.GetIpv4ByIpv6(networkAddress);
            }
        }
        else
        {
            printerType = PrinterType.Local;
        }
    }
}
