using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.CUPS;

public interface ICupsPrinterDnssdFinder
{
    // Tries to return dnssd device IP, if contains
    Task<(string name, Uri uri)?> GetDevicesFromDnssd(string rawUri);
}
