namespace CalleNix.Domain.Models.Settings;

/// <summary>
/// Database settings used using the Settings API
/// </summary>
/// <remarks>
/// the nullable options are set to use the default values from the settings
/// </remarks>
public class DatabaseSettingsApiInput
{
    /// <summary>
    ///     The database host
    /// </summary>
    /// <remarks>
    ///     By default, it is localhost
    /// </remarks> 
    public string? Host { get; init; }

    /// <summary>
    ///     The database port
    /// </summary>
    /// <remarks>
    ///     By default, it is 5432
    /// </remarks>  
    public int? Port { get; init; }

    /// <summary>
    ///     The database name
    /// </summary>
    /// <remarks>
    ///     By default, it is the useridentifier in capital letters
    /// </remarks>  
    public string? Name { get; init; }

    /// <summary>
    ///     The database user
    /// </summary>
    /// <remarks>
    ///     By default, it is the userIdentifier
    /// </remarks>  
    public string? Username { get; set; }

    /// <summary>
    ///     The database password
    /// </summary>
    /// <remarks>
    ///     By default, it is the securityToken
    /// </remarks> 
    public string? Password { get; set; }
}
