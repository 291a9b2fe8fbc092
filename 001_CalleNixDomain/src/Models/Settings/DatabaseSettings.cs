using System.Data.Common;
using Npgsql;

namespace CalleNix.Domain.Models.Settings;

/// <summary>
///     Configuration for the database connection
/// </summary>
/// <remarks>
///     Using default values from the settings
/// </remarks>
public class DatabaseSettings
{
    /// <summary>
    ///     The database host
    /// </summary>
    public string Host { get; init; } = string.Empty;

    /// <summary>
    ///     The database port
    /// </summary>
    public int Port { get; init; }

    /// <summary>
    ///     The database name
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    ///     The database user
    /// </summary>
    public string Username { get; set; } = string.Empty;

    /// <summary>
    ///     The database password
    /// </summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>
    ///     The database type
    /// </summary>
    public DatabaseType DatabaseType { get; init; }

    /// <summary>
    ///     Constructs a database connection string
    /// </summary>
    /// <param name="additionalOptions">Additional options to be apply to the connection string</param>
    /// <returns>The constructed connection string</returns>
    public string GetConnectionString(string additionalOptions = "")
    {
        // Only Postgres yields a connection string; any other DatabaseType falls through to an
        // empty string, so callers receive "" rather than an exception for an unsupported type.
        return DatabaseType switch
        {
            DatabaseType.PostgreSQL => BuildPostgresConnectionString(additionalOptions),
            _ => string.Empty
        };
    }

    /// <summary>
    ///     Builds a postgres connection string
    /// </summary>
    /// <param name="additionalOptions">Additional options to be apply to the connection string</param>
    /// <returns>The constructed connection string</returns>
    private string BuildPostgresConnectionString(string additionalOptions)
    {
        // The additional options are parsed first and the object initializer runs afterwards, so
        // Host, Port, Database, Username and Password always override the same keys passed in
        // additionalOptions. Malformed option text makes the builder throw before any of these are
        // applied.
        return new NpgsqlConnectionStringBuilder(additionalOptions)
        {
            Host = Host,
            Port = Port,
            Database = Name,
            Username = Username,
            Password = Password
        }.ConnectionString;
    }
}
