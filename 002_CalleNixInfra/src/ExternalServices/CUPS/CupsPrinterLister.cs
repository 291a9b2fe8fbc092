/*
 * Builds the map of local CUPS printers keyed by printer id. EnumerateLocalPrinters first installs
 * the CUPS backend and loads the control settings. Then, under a process-wide lock, it parses the
 * CUPS queue list and hands each queue to LoadPrinter. LoadPrinter reuses the cached PrinterInfo
 * with the same name or creates a new one, fills in its port, USB identity, network address and
 * PPD data, drops printers the exception validator rejects, and takes a new id from a counter file
 * when needed. If the whole run fails, the cached list is returned instead.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsPrinterLister(ICupsPrintersParser cupsPrintersParser,
    IFile file, IFileSystem fs, IPpdParser ppdParser,
    IControlSettingsManager controlSettingsManager, IPrinterExceptionValidator printerExceptionValidator,
    IPortUtils portUtils, Infra.Usb.ICupsUsbBasicInfoLoader cupsUsbBasicInfoLoader, 
    ICupsBackendInstaller cupsBackendInstaller, IPrintersCache printersCache,
    INetworkHelper networkHelper) : IPrinterLister
{
    /// <summary>
    /// Static, so every instance shares it: at most one enumeration runs at a time in the process,
    /// which also keeps the read-increment-write of the id counter file in GetNewPrinterId from
    /// overlapping.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    public async Task<Dictionary<string, PrinterInfo>> EnumerateLocalPrinters(CancellationToken cToken)
    {
        Log.Debug("Enumerating the local printers");
        await cupsBackendInstaller.Install(cToken);

        // Set only after WaitAsync returns, so the finally block releases the semaphore only when
        // this call acquired it; a settings failure or cancellation before that leaves the count
        // untouched.
        var lockTaken = false;
        try
        {
            var controlSettings = await controlSettingsManager.GetControlSettings(cToken, false);
            await semaphore.WaitAsync(cToken);
            lockTaken = true;

            var currentList = printersCache.GetCurrentList(false);
            var updatedList = new Dictionary<string, PrinterInfo>();

            var parsedPrinters = cupsPrintersParser.Parse();
            foreach (var cupsPrinter in parsedPrinters)
            {
                LoadPrinter(currentList, updatedList, cupsPrinter, controlSettings);
            }

            return updatedList;
        }
        catch (Exception ex)
        {
            // This also catches cancellation, so a cancelled wait or a failed parse returns the
            // cached list rather than a partial one.
            Log.Error(ex, "Error while listing CUPSPrinters");
            return printersCache.GetCurrentList(false);
        }
        finally
        {
            Log.Debug("Finished enumerating the local printers");
            if (lockTaken)
            {
                semaphore.Release();
            }
        }
    }

    private void LoadPrinter(Dictionary<string, PrinterInfo> currentList,
        Dictionary<string, PrinterInfo> updatedList, CupsPrinterInfo cupsPrinter, ControlSettings cs)
    {
        try
        {
            // Matches by name, not by id; when nothing matches, FirstOrDefault yields a default
            // pair whose Value is null, so a new PrinterInfo is created. Reusing the cached object
            // keeps its Id and any fields not set below.
            var cachedPrinter = currentList.FirstOrDefault(p => p.Value.PrinterName == cupsPrinter.PrinterName).Value;

            var printerInfo = cachedPrinter ?? new PrinterInfo();
            printerInfo.PrinterName = cupsPrinter.PrinterName;
            printerInfo.DeviceUri = cupsPrinter.DeviceUri;
            // Ports are rebuilt from the current device URI on each run, so a changed URI does not
            // leave the old one in the list.
            printerInfo.Ports.Clear();

            if (cupsPrinter.DeviceUri != null)
            {
                printerInfo.Ports.Add(cupsPrinter.DeviceUri.AbsoluteUri);
                if (cupsUsbBasicInfoLoader.LoadFromUri(cupsPrinter.DeviceUri, out var vendor, out var model, out var serial))
                {
                    printerInfo.Manufacturer = vendor;
                    printerInfo.Model = model;
                    printerInfo.SerialNumber = serial;
                }

                LoadPrinterNetworkAddress(printerInfo, cupsPrinter.DeviceUri);
            }

            ppdParser.Parse(printerInfo);

            // A true result excludes the printer: it is not added to updatedList, so it drops out
            // of the returned map even if it was cached.
            if (printerExceptionValidator.ValidatePrinterException(printerInfo,
                    cs.JobAccounting.AcRemotePort,
                    cs.JobAccounting.AcLPDPort))
            {
                return;
            }

            // Only printers without an id get one, so cached printers keep theirs across runs.
            if (string.IsNullOrWhiteSpace(printerInfo.Id.ToString()))
            {
                printerInfo.Id = GetNewPrinterId().ToString();
            }

            // Indexer assignment, so if two queues carry the same id the later one replaces the
            // earlier.
            updatedList[printerInfo.Id] = printerInfo;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error loading CUPS printer {0}", cupsPrinter.PrinterName);
        }
    }

    /// <summary>
    /// Persistent counter: reads the last id from the file, adds one and writes it back. A file
    /// holding "41" yields 42 and then holds "42"; a missing, blank or non-numeric file yields 1.
    /// </summary>
    private int GetNewPrinterId()
    {
        var id = 0;
        if (fs.FileExists(ServiceDefaults.LastPrinterIdFilePath))
        {
            var lastId = file.ReadAllText(ServiceDefaults.LastPrinterIdFilePath);
            if (!string.IsNullOrWhiteSpace(lastId) && int.TryParse(lastId, out var numId))
            {
                id = numId;
            }
        }

        id++;
        file.WriteAllText(ServiceDefaults.LastPrinterIdFilePath, id.ToString());
        return id;
    }

    /// <summary>
    /// Sets Type to CupsNetworkTcp when the URI gives a TCP/IP port with an address, otherwise to
    /// Cups. An address containing ':' is taken as IPv6 and replaced with the IPv4 address the
    /// network helper returns.
    /// </summary>
    private void LoadPrinterNetworkAddress(PrinterInfo printerInfo, Uri deviceUri)
    {
        printerInfo.TcpIpPort = portUtils.GetTcpIpPrinterPort(deviceUri);

        if (printerInfo.TcpIpPort != null && !string.IsNullOrEmpty(printerInfo.TcpIpPort.Ip))
        {
            printerInfo.Type = PrinterType.CupsNetworkTcp;
            if (printerInfo.TcpIpPort.Ip.Contains(":"))
            {
                // IP v6
                printerInfo.TcpIpPort.Ip = networkHelper.GetIpv4ByIpv6(printerInfo.TcpIpPort.Ip);
            }
        }
        else
        {
            printerInfo.Type = PrinterType.Cups;
        }
    }
}
