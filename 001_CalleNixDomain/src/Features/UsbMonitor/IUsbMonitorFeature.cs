using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.UsbMonitor;

/// <summary>
/// CanExecute is separate, so callers can skip ExecuteFeature when USB monitoring should not run.
/// </summary>
public interface IUsbMonitorFeature
{
    /// <summary>
    /// Execute usb monitoring features and populate the printer info for these devices.
    /// </summary>
    Task ExecuteFeature(Dictionary<string, PrinterInfo> printers, CancellationToken cToken);

    /// <summary>
    /// Determines if we should or not run usb monitoring.
    /// </summary>
    Task<bool> CanExecute(CancellationToken cToken);
}
