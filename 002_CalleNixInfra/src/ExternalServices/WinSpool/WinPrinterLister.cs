/*
 * Builds the current map of local Windows printers keyed by printer ID. EnumerateLocalPrinters
 * reads the control settings, then, under a semaphore, enumerates ports, monitors and printers
 * once and hands each printer to LoadPrinter with those lists. LoadPrinter reuses the cached
 * PrinterInfo with the same ID or creates one, then refreshes its spooler fields and resolves its
 * network address. It drops printers flagged by the exception validator, loads legacy settings and
 * stores the rest. A failure for one printer only skips that printer, while a failure of the whole
 * pass returns the cached list instead.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Domain.ExternalServices.WinRegistry;
using CalleNix.Domain.ExternalServices.WinSpool;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;
public class WinPrinterLister : IPrinterLister
{
    private readonly IPrintersCache printersCache;
    private readonly IPortUtils portUtils;
    private readonly IWinSpoolAdapter winSpool;
    private readonly ISpoolDirUtils spoolDirUtils;
    private readonly IPrinterExceptionValidator printerExceptionValidator;
    private readonly IControlSettingsManager controlSettingsManager;
    private readonly IWinPrinterRegistry winPrinterRegistry;
    private readonly ILegacySettingsLoader legacySettingsLoader;
    private readonly INetworkHelper networkHelper;
    /// <summary>
    /// Static with a count of 1, so at most one enumeration runs at a time across every instance of
    /// this class.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    public WinPrinterLister(IPrintersCache printersCache, IPortUtils portUtils, IWinSpoolAdapter winSpool,
        ISpoolDirUtils spoolDirUtils, IPrinterExceptionValidator printerExceptionValidator,
        IControlSettingsManager controlSettingsManager, IWinPrinterRegistry winPrinterRegistry,
        ILegacySettingsLoader legacySettingsLoader, INetworkHelper networkHelper)
    {
        this.printersCache = printersCache;
        this.portUtils = portUtils;
        this.winSpool = winSpool;
        this.spoolDirUtils = spoolDirUtils;
        this.printerExceptionValidator = printerExceptionValidator;
        this.controlSettingsManager = controlSettingsManager;
        this.winPrinterRegistry = winPrinterRegistry;
        this.legacySettingsLoader = legacySettingsLoader;
        this.networkHelper = networkHelper;
    }

    public async Task<Dictionary<string, PrinterInfo>> EnumerateLocalPrinters(CancellationToken cToken)
    {
        bool semaphoreAcquired = false;
        try
        {
            // Read before the wait, so this call is not serialized. If it throws,
            // semaphoreAcquired is still false and nothing is released.
            Domain.Models.Settings.Host.ControlSettings cs = await controlSettingsManager.GetControlSettings(cToken, false);

            await semaphore.WaitAsync(cToken);
            // The flag is set only after WaitAsync completes. A cancellation during the wait
            // throws first, so the finally block never releases a semaphore it does not hold.
            semaphoreAcquired = true;

            List<PrinterInfo> currentList = new(printersCache.GetCurrentList(false).Values);

            // Only printers loaded in this pass are added. A cached printer that the spooler no
            // longer reports is absent from the result.
            Dictionary<string, PrinterInfo> updatedList = [];// Lista atualizada

            List<PORT_INFO_2> localPorts = winSpool.EnumPorts();
            List<MONITOR_INFO_2> monitors = winSpool.EnumMonitors();
            string defaultSpoolDir = spoolDirUtils.GetDefaultSpoolDir();

            foreach (PRINTER_INFO_2 printer in winSpool.EnumPrinters(PRINTER_ENUM.PRINTER_ENUM_LOCAL, null))
            {
                LoadPrinter(currentList, updatedList, printer, defaultSpoolDir, localPorts, monitors, cs);
            }
            return updatedList;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while listing CUPSPrinters");
            // Any exception, including OperationCanceledException from the token, returns the
            // cached list as it stands.
            return printersCache.GetCurrentList(false);
        }
        finally
        {
            if (semaphoreAcquired)
                semaphore.Release();
        }
    }

    private void LoadPrinter(List<PrinterInfo> currentList, Dictionary<string, PrinterInfo> updatedList, PRINTER_INFO_2 printer, string defaultSpoolDir, List<PORT_INFO_2> localPorts, List<MONITOR_INFO_2> monitors, Domain.Models.Settings.Host.ControlSettings cs)
    {
        try
        {
            // This may allocate and write a new ID in the registry the first time a printer is
            // seen.
            string printerId = winPrinterRegistry.GetPrinterId(printer.pPrinterName);

            // Matching by ID rather than by name lets a renamed printer keep its cached object.
            PrinterInfo printerInfo = currentList.Find(p => p.Id == printerId) ?? new PrinterInfo()
            {
                Id = printerId
            };

            printerInfo.PrinterName = printer.pPrinterName;
            // DeviceUri is cleared on every refresh of a Windows printer.
            printerInfo.DeviceUri = null;
            printerInfo.Driver = printer.pDriverName;
            // Entries of the comma-separated port list are kept as split, without trimming.
            printerInfo.Ports = [.. printer.pPortName.Split(",")];
            printerInfo.ShareName = printer.pShareName ?? string.Empty;
            printerInfo.SpoolDir = spoolDirUtils.GetPrinterSpoolDir(printerInfo, defaultSpoolDir);
            printerInfo.SeparatorFile = winPrinterRegistry.GetSeparatorFile(printerInfo.PrinterName);

            LoadPrinterNetworkAddress(printerInfo, localPorts, monitors);

            if (printerInfo.TcpIpPort != null)
            {
                printerInfo.Type = PrinterType.Network;
            }

            // A true result excludes the printer. Returning here skips both the legacy settings
            // and the insert, so the printer disappears from the result. The job-accounting remote
            // and LPD ports feed this check.
            if (printerExceptionValidator.ValidatePrinterException(printerInfo, cs.JobAccounting.AcRemotePort, cs.JobAccounting.AcLPDPort))
            {
                return;
            }

            legacySettingsLoader.LoadLegacyPrinterSettings(printerInfo);
            
            // The indexer overwrites, so if two printers report the same ID, the later one in the
            // enumeration wins.
            updatedList[printerInfo.Id] = printerInfo;
        }
        catch (Exception ex)
        {
            // The error is logged and this printer is left out of updatedList, while enumeration
            // continues with the next printer.
            Log.Error(ex, "Error loading Windows printer {0}", printer.pPrinterName);
        }
    }

    /// <summary>
    /// Sets Type to Network when an address with a non-empty IP is found, and to Local otherwise.
    /// TcpIpPort keeps the lookup result either way.
    /// </summary>
    private void LoadPrinterNetworkAddress(PrinterInfo printerInfo, List<PORT_INFO_2> localPorts, List<MONITOR_INFO_2> monitors)
    {
        printerInfo.TcpIpPort = portUtils.GetTcpIpPrinterPort(printerInfo.Ports, localPorts, monitors);
        if (printerInfo.TcpIpPort is not null && !string.IsNullOrEmpty(printerInfo.TcpIpPort?.Ip))
        {
            printerInfo.Type = PrinterType.Network;
            // A colon marks an IPv6 address, which is replaced with the IPv4 address that
            // networkHelper maps it to.
            if (printerInfo.TcpIpPort.Ip.Contains(':')) // Se for IPV6
            {
                printerInfo.TcpIpPort.Ip = networkHelper.GetIpv4ByIpv6(printerInfo.TcpIpPort.Ip);
            }
        }
        else
        {
            printerInfo.Type = PrinterType.Local;
        }
    }

}
