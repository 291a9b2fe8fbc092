using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface IDisableAdvancedSettingsFeature
{
    /// <summary>
    /// Checked for each printer by name.
    /// </summary>
    bool IsEnabled(string printerName);
    /// <summary>
    /// Should only be called when advanced settings are disabled.
    /// </summary>
    void SaveLastEcoTonerDate();
}
