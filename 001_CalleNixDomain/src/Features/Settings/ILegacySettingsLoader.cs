using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Processes job legacy settings (from registry).
/// </summary>
public interface ILegacySettingsLoader
{
    /// <summary>
    /// Loads the current job settings to be used from the customer control options.
    /// </summary>
    void LoadLegacyPrinterSettings(PrinterInfo printerInfo);
}
