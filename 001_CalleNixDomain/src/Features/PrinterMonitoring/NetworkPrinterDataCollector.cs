/*
 * Fills in hardware details for locally known network printers using data from the host service.
 * CollectData selects printers that have an IP and, unless forced, were last synced at least the
 * configured SNMP interval ago. Their IPs are sent to the host in batches of five, and any IP the
 * batches did not answer is retried one by one. Each result is copied onto every printer sharing
 * its IP, and the selected printers get a new LastSync. Failures are logged and never reach the
 * caller.
 */
using System.Collections.Concurrent;
using CalleNix.Domain.Models;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Commons;
using CalleNix.Domain.ExternalServices.Host;

namespace CalleNix.Domain.Features.PrinterMonitoring
{
    public class NetworkPrinterDataCollector : INetworkPrinterDataCollector
    {
        private readonly IHostHttpClient hostHttpClient;
        private readonly IOptionsMonitor<AgentSettings> settings;

        public NetworkPrinterDataCollector(IHostHttpClient hostHttpClient, IOptionsMonitor<AgentSettings> settings)
        {
            this.hostHttpClient = hostHttpClient;
            this.settings = settings;
        }

        public async Task CollectData(
            Dictionary<string, PrinterInfo> printers,
            bool forceLoadNetworkPrinter,
            CancellationToken cToken)
        {
            try
            {
                // Printers without a TCP/IP port or with an empty IP are never queried. This also
                // keeps the later TcpIpPort.Ip accesses from meeting null.
                IEnumerable<PrinterInfo> searchablePrinters = printers.Values
                    .Where(printer => printer.TcpIpPort != null && !string.IsNullOrEmpty(printer.TcpIpPort.Ip))
                ;

                if (!forceLoadNetworkPrinter)
                {
                    // Example: with an interval of 30, a printer last synced 45 minutes ago is
                    // queried, and one synced 10 minutes ago is skipped.
                    searchablePrinters = searchablePrinters.Where(printer => (DateTime.Now - printer.LastSync).TotalMinutes >= settings.CurrentValue.SNMPQueryInterval);
                }

                // The queries are built once into a list here. searchablePrinters stays a lazy
                // query and is evaluated again by the LastSync loop below.
                List<HostGetPrintersQuery> allQueries = [.. searchablePrinters.Select(printer => new HostGetPrintersQuery { AddressName = printer.TcpIpPort.Ip })];
                if (allQueries.Count == 0)
                {
                    return;
                }

                foreach (HostFoundPrinters printer in await GetPrinterDataFromHost(allQueries, cToken))
                {
                    FillLocalPrinterData(printer, printers);
                }

                // LastSync is stamped on every selected printer, including those no host answer
                // matched. Those printers therefore also wait a full interval before they are
                // queried again.
                foreach (PrinterInfo n in searchablePrinters)
                {
                    n.LastSync = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to collect printer data");
            }
        }

        /// <summary>
        /// Copies one host result onto every local printer whose IP exactly equals its AddressName,
        /// so several queues for one device all receive the data. Null text fields become empty
        /// strings.
        /// </summary>
        private static void FillLocalPrinterData(HostFoundPrinters loadedPrinter, Dictionary<string, PrinterInfo> printers)
        {
            if (loadedPrinter == null)
            {
                Serilog.Log.Error("FillLocalPrinterData - Loaded printer is null");
                return;
            }

            if (printers == null)
            {
                Serilog.Log.Error("FillLocalPrinterData - Printers is null");
                return;
            }

            IEnumerable<PrinterInfo> localPrinterList = printers.Values.Where(p => p.TcpIpPort != null && !string.IsNullOrEmpty(p.TcpIpPort.Ip) && p.TcpIpPort.Ip == loadedPrinter.AddressName);
            foreach (PrinterInfo printer in localPrinterList)
            {
                try
                {
                    printer.MacAddress = loadedPrinter.MacAddress ?? string.Empty;
                    printer.Manufacturer = loadedPrinter.Manufacturer ?? string.Empty;
                    printer.Model = loadedPrinter.Model ?? string.Empty;
                    printer.SerialNumber = loadedPrinter.SerialNumber ?? string.Empty;
                    printer.IsScan = loadedPrinter.IsScan;
                    printer.IsDuplex = loadedPrinter.IsDuplex;
                    printer.IsCopier = loadedPrinter.IsCopier;
                    printer.IsColor = loadedPrinter.IsColor;
                    printer.IsFax = loadedPrinter.IsFax;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Failed to fill local printer data");
                }
            }
        }

        private async Task<List<HostFoundPrinters>> GetPrinterDataFromHost(
            List<HostGetPrintersQuery> allQueries,
            CancellationToken cToken)
        {
            List<HostFoundPrinters> foundPrinters = [];
            // Each batch is a separate request. If a batch fails, it is logged, and its addresses
            // fall through to the one-by-one retry below.
            const int queriesPerHostRequest = 5;

            // We send 5 queries per request to the host to avoid timeout issues
            for (int i = 0; i < allQueries.Count; i += queriesPerHostRequest)
            {
                // Example: 12 queries give batches starting at 0, 5 and 10, holding 5, 5 and 2
                // queries.
                IEnumerable<HostGetPrintersQuery> loopQueries = allQueries.Skip(i).Take(queriesPerHostRequest);
                try
                {
                    HostGetPrintersResult result = await hostHttpClient.GetPrinters(loopQueries.ToList(), cToken);
                    // Null entries in an answer are dropped so that the IP lookup below can read
                    // AddressName.
                    foundPrinters.AddRange(result.FoundPrinters.Where(p => p != null));
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Error loading printer data");
                }
            }

            IEnumerable<string> foundIps = foundPrinters.Select(p => p.AddressName);
            // Any queried IP missing from all batch answers is retried individually. This covers
            // both IPs the host did not know and IPs whose batch failed.
            IEnumerable<HostGetPrintersQuery> notFoundAdresses = allQueries.Where(p => !foundIps.Contains(p.AddressName));
            foundPrinters.AddRange(await TryLoadNotFoundPrinters(notFoundAdresses, cToken));
            return foundPrinters;
        }

        private async Task<List<HostFoundPrinters>> TryLoadNotFoundPrinters(
            IEnumerable<HostGetPrintersQuery> notFound,
            CancellationToken cToken)
        {
            List<HostFoundPrinters> foundPrinters = [];

            // One GetPrinterV2 request is made per address. A non-success result is thrown and
            // caught right here, so a failing address costs only a log line.
            foreach (string notFoundAddress in notFound.Select(n => n.AddressName))
            {
                try
                {
                    Serilog.Log.Debug("Printer \"{0}\" was not found in the TORRELIO Print Host cache", notFoundAddress);
                    string[] queryParams = [notFoundAddress];

                    var result = await hostHttpClient.GetPrinterV2(queryParams, cToken);
                    if (result.Result != HostRequestResult.Success)
                    {
                        throw new TimeUpdateException($"Error on GetPrinterv2 {result.ErrorDescription}");
                    }

                    foundPrinters.Add(result.PrinterDevice);
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Error loading printer data \"{0}\"", notFoundAddress);
                }
            }

            return foundPrinters;
        }
    }
}
