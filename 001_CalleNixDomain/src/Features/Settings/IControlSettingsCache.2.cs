/*
 * Declares get and replace access to one cached ControlSettings value.
 */
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Settings;

public interface IControlSettingsCache
{
    public ControlSettings GetCache();
    public void UpdateCache(ControlSettings cs);
}
