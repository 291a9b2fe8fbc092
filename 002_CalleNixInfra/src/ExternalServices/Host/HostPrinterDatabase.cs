/*
 * Registers the printers held in the local cache with the host, one at a time.
 * AddPrintersToHostDatabase takes the cache copy and awaits AddPrinterToHostDatabase for each
 * entry in turn. Printers that fail Validate are skipped. Any error while building or sending one
 * printer is logged, so the next printer is still tried.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;
using Serilog;
using System.Text.Json;

namespace CalleNix.Infra.ExternalServices.Host
{
    public class HostPrinterDatabase : IHostPrinterDatabase
    {
        private readonly IHostHttpClient hostHttpClient;
        private readonly IPrintersCache printersCache;

        public HostPrinterDatabase(IHostHttpClient hostHttpClient, IPrintersCache printersCache)
        {
            this.hostHttpClient = hostHttpClient;
            this.printersCache = printersCache;
        }

        /// <summary>
        /// Adicionar impressoras na base de dados do TORRELIOPrintHost
        /// </summary>
        public async Task AddPrintersToHostDatabase(CancellationToken cToken)
        {
            var printersCopy = printersCache.GetCacheCopy();
            foreach (var printer in printersCopy)
            {
                // Each entry's value is sent in order, waiting for one request to finish before
                // the next starts.
                await AddPrinterToHostDatabase(printer.Value, cToken);
            }
        }

        /// <summary>
        /// Adicionar impressora na base de dados do TORRELIOPrintHost
        /// </summary>
        private async Task AddPrinterToHostDatabase(PrinterInfo printer, CancellationToken cToken)
        {
            if (!Validate(printer))
            {
                return;
            }

            try
            {
                Log.Debug("Adding printer {0} to TORRELIOPrintHost", printer.PrinterName);
                // Defaults fit a printer without a TCP/IP port: address fields stay empty strings,
                // and IsLocal is true for every printer.
                var addPrinterDeviceInfo = new HostAddPrinterDeviceInfo()
                {
                    AddressName = "",
                    AddressPort = "",
                    IsLocal = true,
                    IsUsb = printer.IsUsb,
                    MacAddress = printer.MacAddress,
                    Manufacturer = printer.Manufacturer,
                    ModelName = printer.Model,
                    PrinterName = printer.PrinterName,
                    SerialNumber = printer.SerialNumber
                };
                if (printer.TcpIpPort != null)
                {
                    addPrinterDeviceInfo.AddressPort = printer.TcpIpPort.Port.ToString();
                    addPrinterDeviceInfo.AddressName = printer.TcpIpPort.Ip;
                }
                if (!string.IsNullOrWhiteSpace(printer.ShareName))
                {
                    // A share is sent as one entry qualified with this machine's name, so machine
                    // PC01 and share Lab give PC01\Lab.
                    addPrinterDeviceInfo.Shares = new(1)
                    {
                        new HostAddPrinterShareNameInfo()
                        {
                            SharedName = $"{Environment.MachineName}\\{printer.ShareName}"
                        }
                    };
                }

                var parameters = new string[]
                {
                    JsonSerializer.Serialize(addPrinterDeviceInfo)
                };
                var result = await hostHttpClient.AddPrinter(parameters, cToken);
                // A refused request becomes an exception so that it reaches the catch below and is
                // logged with the printer name.
                if (result.Result != HostRequestResult.Success)
                {
                    throw new TimeUpdateException(result.ErrorDescription);
                }
            }
            catch (Exception ex)
            {
                // Any exception, cancellation included, is logged here and not rethrown, so the
                // loop moves on to the next printer.
                Log.Error("Error while adding printer {0} to TORRELIOPrintHost. {1}", printer.PrinterName, ex);
            }
        }

        /// <summary>
        /// Validar as informações necessárias na impressora, com regras diferentes para USB ou IP
        /// </summary>
        private bool Validate(PrinterInfo printer)
        {
            // USB printers pass without further checks; others need a serial number, a MAC address
            // and a TCP/IP port.
            if (printer.IsUsb)
            {
                return true;
            }
            else
            {
                return !string.IsNullOrWhiteSpace(printer.SerialNumber) && !string.IsNullOrWhiteSpace(printer.MacAddress) && printer.TcpIpPort != null;
            }
        }
    }
}
