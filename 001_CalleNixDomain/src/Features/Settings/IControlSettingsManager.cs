using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Control Settings Manager.
/// </summary>
public interface IControlSettingsManager
{
    /// <summary>
    /// Gets the control settings.
    /// </summary>
    /// <param name="cToken">The c token.</param>
    /// <returns></returns>
    Task<ControlSettings> GetControlSettings(CancellationToken cToken, bool forceDownload = false);
}
