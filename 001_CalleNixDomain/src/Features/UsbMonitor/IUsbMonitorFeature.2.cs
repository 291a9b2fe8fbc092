using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.UsbMonitor;

public interface IUsbMonitorFeature
{
    /// <summary>
    /// Callers can check CanExecute first so a disabled monitor is skipped.
    /// </summary>
    Task ExecuteFeature(CancellationToken cToken);
    /// <summary>
    /// Returns false if USB monitor is disabled or hasn't usbPrinters
    /// </summary>
    Task<bool> CanExecute(CancellationToken cToken);
}
