namespace CalleNix.Domain.Models.Settings;

/// <summary>
/// Certificate settings used by the agent, always using the p12 format.
/// </summary>
public class CertificateSettings
{
    /// <summary>
    ///     Path to the certificate file
    /// </summary>
    public string? CertificatePath { get; set; }

    /// <summary>
    ///     Password to the certificate file
    /// </summary>
    public string? CertificatePassword { get; set; }
}
