/*
 * Registers a local printer with the host by sending one JSON-serialized HostAddPrinterDeviceInfo
 * through AddPrinter. Printers that fail Validate are skipped silently. Any failure after that,
 * including an unsuccessful reply, is logged instead of thrown, so callers cannot tell whether
 * registration succeeded.
 */
using System.Text.Json;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Infra.ExternalServices.Host;

public class HostPrinterDatabase(IHostHttpClient hostHttpClient) : IHostPrinterDatabase
{
    public async Task AddPrinterToHostDatabase(PrinterInfo printer, CancellationToken cToken)
    {
        if (!Validate(printer)) return;

        try
        {
            Log.Debug("Adding printer {0} to TORRELIOPrintHost", printer.PrinterName);
            var printerDevice = new HostAddPrinterDeviceInfo
            {
                IsLocal = true,
                IsUsb = printer.IsUsb,
                ModelName = printer.Model,
                Manufacturer = printer.Manufacturer,
                PrinterName = printer.PrinterName,
                MacAddress = printer.MacAddress,
                SerialNumber = printer.SerialNumber,
                AddressName = "",
                AddressPort = ""
            };

            // Address and port stay empty strings unless the printer has a network port; then the
            // port is ServiceDefaults.PrintersDefaultTcpIpPort as text.
            if (printer.HasNetworkPort)
            {
                printerDevice.AddressPort = ServiceDefaults.PrintersDefaultTcpIpPort.ToString();
                printerDevice.AddressName = printer.NetworkAddress;
            }

            if (!string.IsNullOrWhiteSpace(printer.ShareName))
            {
                // The share is qualified with the machine name, so share "Lab" on machine "PC1" is
                // sent as "PC1\Lab".
                printerDevice.Shares = new List<HostAddPrinterShareNameInfo>
                {
                    new() { SharedName = Environment.MachineName + "\\" + printer.ShareName }
                };
            }

            var addPrinterMethodParameters = new[]
            {
                JsonSerializer.Serialize(printerDevice)
            };

            var hostResult = await hostHttpClient.AddPrinter(addPrinterMethodParameters, cToken);
            if (hostResult.Result != HostRequestResult.Success)
            {
                // Thrown only to reach the catch below, which logs it.
                throw new TimeUpdateException(hostResult.ErrorDescription);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while adding printer {0} to TORRELIOPrintHost", printer.PrinterName);
        }
    }

    private bool Validate(PrinterInfo printer)
    {
        // && binds tighter than ||, so a USB printer always passes, while any other printer needs
        // a serial number, a MAC address and a network port.
        return printer.IsUsb ||
               !string.IsNullOrWhiteSpace(printer.SerialNumber) &&
               !string.IsNullOrWhiteSpace(printer.MacAddress) && printer.HasNetworkPort;
    }
}
