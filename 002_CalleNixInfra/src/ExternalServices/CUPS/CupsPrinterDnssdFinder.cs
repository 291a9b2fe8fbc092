/*
 * Resolves a backend dnssd device URI to a printer IP by browsing mDNS with Zeroconf. The service
 * name and type are parsed from the URI, and each discovered service is matched by display name or
 * by the bracketed hex id. The first match completes a TaskCompletionSource and cancels the
 * browse. The result pairs the original URI with an https URI whose host is the found IP. Null
 * means the URI was not a parsable dnssd URI, nothing matched or the lookup failed.
 */
using CalleNix.Domain.Defaults;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Zeroconf;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsPrinterDnssdFinder : ICupsPrinterDnssdFinder
{
    public async Task<(string originalUri, Uri? resolvedUri)?> GetDevicesFromDnssd(string rawUri)
    {
        if (string.IsNullOrWhiteSpace(rawUri))
            return null;

        var ddnssdPrefix = ServiceDefaults.TorrelioBackendScheme + "://dnssd/";
        if (!rawUri.StartsWith(ddnssdPrefix))
        {
            return null;
        }

        try
        {
            var content = rawUri.Substring(ddnssdPrefix.Length);

            // The query string and a trailing slash are removed before the name is split.
            var queryIndex = content.IndexOf('?');
            if (queryIndex >= 0) content = content.Substring(0, queryIndex);
            if (content.EndsWith("/")) content = content.Substring(0, content.Length - 1);

            // For My%20Printer%20%5BA1B2C3%5D._ipp._tcp.local the service name decodes to My
            // Printer [A1B2C3] and the type is _ipp._tcp.local; fewer than four dot-separated
            // parts give null.
            var parts = content.Split('.');
            if (parts.Length >= 4)
            {
                var encodedServiceName = parts[0];
                var serviceName = WebUtility.UrlDecode(encodedServiceName);

                var serviceType = string.Join(".", parts.Skip(1));

                // Splits My Printer [A1B2C3] into display name My Printer and id A1B2C3; the id
                // must be uppercase hex, and a name without brackets becomes the display name with
                // an empty id.
                var printerNameMatch = Regex.Match(serviceName, @"^(.+?)\s*\[([A-F0-9]+)\]");
                var printerDisplayName = printerNameMatch.Success ? printerNameMatch.Groups[1].Value.Trim() : serviceName;
                var macAddress = printerNameMatch.Success ? printerNameMatch.Groups[2].Value : "";

                using (var cts = new CancellationTokenSource())
                {
                    var tcs = new TaskCompletionSource<(string originalUri, Uri? resolvedUri)?>();

                    await Zeroconf.ZeroconfResolver.ResolveAsync(
                        serviceType,
                        TimeSpan.FromSeconds(5),
                        2,
                        2000,
                        service =>
                        {
                            Serilog.Log.Information("Device discovered via mDNS: {ServiceName} ({ServiceType})",
                                                  service.DisplayName, serviceType);
                            // A service matches when its display name contains the expected name
                            // or its id contains the hex id, and it reports an IP address.
                            if ((service.DisplayName.Contains(printerDisplayName, StringComparison.OrdinalIgnoreCase) ||
                                 (!string.IsNullOrEmpty(macAddress) && service.Id.Contains(macAddress, StringComparison.OrdinalIgnoreCase))) &&
                                !string.IsNullOrEmpty(service.IPAddress))
                            {
                                var ip = IPAddress.Parse(service.IPAddress);
                                var httpUri = new Uri($"https://{ip}");
                                tcs.TrySetResult((rawUri, httpUri));
                                // Cancelling stops the browse after the first match; later matches
                                // cannot replace the result because TrySetResult succeeds only
                                // once.
                                cts.Cancel();
                            }
                        },
                        cts.Token).ContinueWith(tsk =>
                        {
                            // A cancelled browse is expected after a match, so only a real fault
                            // is logged and completes the source with null.
                            if (!tsk.IsCanceled && tsk.IsFaulted)
                            {
                                Serilog.Log.Warning("Failed to resolve mDNS service: {0} ({1}), Error: {2}", serviceName, serviceType, tsk.Exception?.Message);
                                tcs.TrySetResult(null);
                            }
                        });

                    // The continuation has already run at this point, so an incomplete source
                    // means the browse ended without a match and the method falls through to null.
                    if (tcs.Task.IsCompleted)
                    {
                        return await tcs.Task;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning("Falha ao analisar URI dnssd: {Uri}, Erro: {Error}", rawUri, ex.Message);
        }

        return null;
    }
}
