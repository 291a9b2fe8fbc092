namespace CalleNix.Domain.Features.UsbMonitor;

/// <summary>
/// Manages usb error monitoring and clean up.
/// </summary>
public interface IUsbErrorMonitor
{
    /// <summary>
    /// Increment errors.
    /// </summary>
    void RegisterError();

    /// <summary>
    /// Returns true when usbmon has errors to handle.
    /// </summary>
    bool HasErrors();

    /// <summary>
    /// Clean up usb monitor error count.
    /// </summary>
    void DoCleanup();

    /// <summary>
    /// Returns the total number of occourances on errors.
    /// </summary>
    int TotalErrors();
}
