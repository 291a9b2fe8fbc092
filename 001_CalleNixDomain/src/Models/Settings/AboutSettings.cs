/*
 * Holds a theme number, a version string and a language that defaults to
 * DefaultSettings.DefaultLanguage.
 */
using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Models.Settings;

public class AboutSettings
{
    public int Theme { get; set; } = 0;
    public string Version { get; set; } = string.Empty;
    public string Language { get; set; } = DefaultSettings.DefaultLanguage;
}
