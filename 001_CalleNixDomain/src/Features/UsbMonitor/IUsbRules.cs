namespace CalleNix.Domain.Features.UsbMonitor;

/// <summary>
/// Validates usb rules to the given model and manufacturer.
/// </summary>
public interface IUsbRules
{
    /// <summary>
    /// Checks if we should monitor this usb printer.
    /// Returns true when we should monitor it, false otherwise.
    /// </summary>
    /// <param name="manufacturer">Device manufacturer.</param>
    /// <param name="model">Device model name.</param>
    Task<bool> ShouldMonitor(string manufacturer, string model, CancellationToken cToken);
}
