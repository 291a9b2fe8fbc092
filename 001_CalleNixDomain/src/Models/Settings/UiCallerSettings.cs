using CalleNix.Domain.Defaults;
using Serilog.Events;

namespace CalleNix.Domain.Models.Settings;

/// <summary>
///     Setting used by the ui caller
/// </summary>
public class UiCallerSettings
{
    /// <summary>
    ///     Ignore certificate from server connection
    /// </summary>
    public bool DisableCertificateValidation { get; set; } = DefaultSettings.DisableCertificateValidation;

    /// <summary>
    ///     Ignore certificate that come from a public https server sync with web server
    /// </summary>
    public bool DisablePublicServerCertificateValidation { get; set; }
        = DefaultSettings.DisablePublicServerCertificateValidation;

    /// <summary>
    ///     Log level for the UI caller
    /// </summary>
    public LogEventLevel LogLevel { get; set; } = LogEventLevel.Error;
}
