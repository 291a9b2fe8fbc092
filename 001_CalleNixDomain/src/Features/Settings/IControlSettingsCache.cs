using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Control Settings cache.
/// </summary>
public interface IControlSettingsCache
{
    /// <summary>
    /// Gets the cache.
    /// </summary>
    /// <returns></returns>
    ControlSettings GetCache();
    
    /// <summary>
    /// Updates the cache with latest control settings.
    /// </summary>
    /// <param name="cs">The cs.</param>
    void UpdateCache(ControlSettings cs);
}
