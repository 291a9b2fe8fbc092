namespace CalleNix.Domain.Models.Settings;

/// <summary>
///     ProxySettings
/// </summary>
public class ProxySettings
{
    /// <summary>
    ///     Address of proxy server
    /// </summary>
    public string ProxyAddress { get; set; } = string.Empty;

    /// <summary>
    ///     User of proxy server
    /// </summary>
    public string ProxyUsername { get; set; } = string.Empty;

    /// <summary>
    ///     Password of proxy server
    /// </summary>
    public string ProxyPassword { get; set; } = string.Empty;
}
