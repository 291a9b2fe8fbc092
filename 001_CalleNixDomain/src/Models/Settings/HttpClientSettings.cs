using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Models.Settings;

/// <summary>
/// Types of http clients used by the agent
/// </summary>
public class HttpClientSettings
{
    /// <summary>
    /// Http client server address
    /// </summary>
    public string Address { get; set; } = string.Empty;

    /// <summary>
    ///     Ignore certificate from server connection
    /// </summary>
    public bool DisableCertificateValidation { get; set; } = DefaultSettings.DisableCertificateValidation;
    
    /// <summary>
    ///     Enable proxy with custom settings
    /// </summary>
    public bool EnableProxy  { get; set; } = DefaultSettings.EnableProxy;
    
}
