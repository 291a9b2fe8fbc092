using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrinterMonitoring;

/// <summary>
/// Logic to list a grab printers for other object usage.
/// </summary>
public interface IPrinterLister
{
    /// <summary>
    /// List of Local (if any) and Shared printers (if any)
    /// </summary>
    /// <returns></returns>
    Task<Dictionary<string, PrinterInfo>> EnumerateLocalPrinters(CancellationToken cToken);
}
