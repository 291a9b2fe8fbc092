using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.CUPS;

/// <summary>
/// A null tuple and a null resolvedUri are distinct outcomes.
/// </summary>
public interface ICupsPrinterDnssdFinder
{
    // Tries to return dnssd device IP, if contains
    Task<(string originalUri, Uri? resolvedUri)?> GetDevicesFromDnssd(string rawUri);
}
