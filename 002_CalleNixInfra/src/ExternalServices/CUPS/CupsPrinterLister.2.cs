/*
 * Enumerates the queues installed in CUPS and hands each one to the caller as an
 * EnumeratedPrinter. It first installs the CUPS backend and waits for control settings, then takes
 * a static semaphore so only one enumeration runs at a time across all instances. Printers from
 * the printers parser are loaded in parallel: USB details come from the device URI, driver and
 * queue settings from the PPD parser, and network address and type from the port utilities. A
 * printer that fails to load is logged and skipped. The Windows spooler overload is not supported.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Infra.Usb;
using Serilog;
using Vanara.PInvoke;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsPrinterLister : IPrinterLister
{
    /// <summary>
    /// Static, so it serialises enumerations across every instance of this class.
    /// </summary>
    private readonly static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
    private readonly ICupsPrintersParser cupsPrintersParser;
    private readonly IPpdParser ppdParser;
    private readonly IControlSettingsManager controlSettingsManager;
    private readonly IPortUtils portUtils;
    private readonly ICupsUsbBasicInfoLoader cupsUsbBasicInfoLoader;
    private readonly ICupsBackendInstaller cupsBackendInstaller;
    private readonly INetworkHelper networkHelper;

    public CupsPrinterLister(
        ICupsPrintersParser cupsPrintersParser,
        IPpdParser ppdParser,
        IControlSettingsManager controlSettingsManager,
        IPortUtils portUtils,
        ICupsUsbBasicInfoLoader cupsUsbBasicInfoLoader,
        ICupsBackendInstaller cupsBackendInstaller,
        INetworkHelper networkHelper)
    {
        this.cupsPrintersParser = cupsPrintersParser;
        this.ppdParser = ppdParser;
        this.controlSettingsManager = controlSettingsManager;
        this.portUtils = portUtils;
        this.cupsUsbBasicInfoLoader = cupsUsbBasicInfoLoader;
        this.cupsBackendInstaller = cupsBackendInstaller;
        this.networkHelper = networkHelper;
    }

    public async Task ListLocalPrinters(Action<EnumeratedPrinter> onFound, CancellationToken cToken)
    {
        Log.Debug("Enumerating the local printers");
        // Runs outside the try, so a failed install propagates without the error log below and
        // before the semaphore is requested.
        await cupsBackendInstaller.Install(cToken);
        // Records whether WaitAsync succeeded so the semaphore is released only when it was taken;
        // a cancelled wait must not release it.
        var acquired = false;
        try
        {
            var _ = await controlSettingsManager.GetControlSettings(cToken); //Only to wait for the "loading" bool
            await semaphore.WaitAsync(cToken); //CUPS PPD file is a global file, we need to make sure only one PPD is processed per time
            acquired = true;
            // The callback may run on several threads at once, so onFound must tolerate concurrent
            // calls; the loop body itself awaits nothing.
            await Parallel.ForEachAsync(cupsPrintersParser.Parse(), async (printer, tkn) =>
            {
                if (TryLoadPrinter(printer, out var enumeratedPrinter))
                {
                    if (enumeratedPrinter != null)
                    {
                        onFound(enumeratedPrinter);
                    }
                }
            });
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while listing CUPS Printers");
            throw;
        }
        finally
        {
            Log.Debug("Finished enumerating the local printers");
            if (acquired)
            {
                semaphore.Release();
            }
        }
    }

    /// <summary>
    /// Any exception is logged and yields false with a null result, so one bad queue does not stop
    /// the others. Ports holds the device URI only when one exists.
    /// </summary>
    private bool TryLoadPrinter(CupsPrinterInfo cupsPrinter, out EnumeratedPrinter? result)
    {
        try
        {
            string? manufacturer = null, model = null, serialNumber = null;
            var ports = new List<string>();
            if (cupsPrinter.DeviceUri != null)
            {
                ports.Add(cupsPrinter.DeviceUri.AbsoluteUri);
                cupsUsbBasicInfoLoader.LoadFromUri(cupsPrinter.DeviceUri, out manufacturer, out model, out serialNumber);
            }

            var parseResult = ppdParser.Parse(cupsPrinter);

            LoadPrinterNetworkAddress(cupsPrinter.DeviceUri, out var printerAddress, out var printerType);

            // The checksum is computed from the queue, its network address (empty when there is
            // none) and the driver name.
            var printer = new EnumeratedPrinter()
            {
                CupsQueueSettings = parseResult.CupsQueueSettings,
                Driver = parseResult.Driver,
                Name = cupsPrinter.PrinterName,
                Ports = ports,
                SeparatorFile = string.Empty,
                ShareName = string.Empty,
                SpoolDir = string.Empty,
                NetworkAddress = printerAddress,
                Type = printerType,
                Manufacturer = manufacturer,
                Model = model,
                SerialNumber = serialNumber,
                CheckSum = cupsPrinter.GetCheckSum(printerAddress ?? string.Empty, parseResult.Driver),
            };

            result = printer;
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error loading CUPS printer {0}", cupsPrinter.PrinterName);
        }

        result = null;
        return false;
    }

    /// <summary>
    /// Defaults to Local with no address; the printer becomes Network only when the port utilities
    /// return a non-empty IP.
    /// </summary>
    private void LoadPrinterNetworkAddress(Uri? deviceUri, out string? networkAddress, out PrinterType printerType)
    {
        printerType = PrinterType.Local;
        networkAddress = null;
        if (deviceUri == null)
        {
            return;
        }

        var portInfo = portUtils.GetTcpIpPrinterPort(deviceUri);
        if (portInfo is not null && !string.IsNullOrWhiteSpace(portInfo.Ip))
        {
            printerType = PrinterType.Network;
            networkAddress = portInfo.Ip;
            // A colon marks an IPv6 address such as fe80::1, which is mapped to IPv4 through the
            // network helper.
            if (networkAddress.Contains(":"))
            {
                //ipv6
                networkAddress = networkHelper.GetIpv4ByIpv6(networkAddress);
            }
        }
        else
        {
            printerType = PrinterType.Local;
        }
    }

    public bool TryLoadPrinter(Vanara.PInvoke.WinSpool.PRINTER_INFO_2 printer, List<Vanara.PInvoke.WinSpool.PORT_INFO_2> localPorts, List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> monitors, out EnumeratedPrinter? result)
    {
        throw new NotSupportedException();
    }
}
