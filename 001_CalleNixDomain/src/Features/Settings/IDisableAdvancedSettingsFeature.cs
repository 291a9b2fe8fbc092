using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Manages the disable advanced settings behavior.
/// </summary>
public interface IDisableAdvancedSettingsFeature
{
    /// <summary>
    /// Search current printer settings to check if this feature is enabled or not.
    /// </summary>
    bool IsEnabled(PrinterInfo printerInfo);

    /// <summary>
    /// Save last EcoToner date of execution.
    /// </summary>
    void SaveLastEcoTonerDate();
}
