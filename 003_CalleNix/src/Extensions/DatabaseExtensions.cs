/*
 * Registers two scoped EF Core contexts. PublicServerDbContext gets a connection built from the
 * current DatabaseSettings each time its options are built. LocalSettingsDbContext uses SQLite at
 * a fixed file path. Because options are scoped and read IOptionsMonitor.CurrentValue, each new
 * scope picks up the latest database settings. CreateDbConnection rejects an empty connection
 * string or an unsupported type, and tags any exception before rethrowing it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Npgsql;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Infra.Database;
using Microsoft.Data.Sqlite;
using System;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Extensions;

[ExcludeFromCodeCoverage(Justification = "Não há sentido em testar a injeção de dependências e métodos do HostBuilder")]
public static class DatabaseExtensions
{
    public static void ConfigureDatabase(this IServiceCollection services)
    {
        services.AddDbContext<PublicServerDbContext>((provider, options) =>
            {
                IOptionsMonitor<DatabaseSettings> databaseSettings = provider.GetRequiredService<IOptionsMonitor<DatabaseSettings>>();
                // The connection is built before the switch. A blank connection string or a
                // non-PostgreSQL type therefore throws here, when the context is first resolved in
                // a scope.
                DbConnection databaseConnection = CreateDbConnection(databaseSettings.CurrentValue);
                // CreateDbConnection has already thrown for every type except PostgreSQL, so only
                // that case can reach this switch.
                switch (databaseSettings.CurrentValue.DatabaseType)
                {
                    case DatabaseType.PostgreSQL:
                        options.UseNpgsql(databaseConnection);
                        break;
                }
            },
            contextLifetime: ServiceLifetime.Scoped,
            optionsLifetime: ServiceLifetime.Scoped
        );

        services.AddDbContext<LocalSettingsDbContext>((provider, options) =>
            {
                options.UseSqlite(new SqliteConnection($"Data Source={ServiceDefaults.SqliteDbPath};"));
            },
            contextLifetime: ServiceLifetime.Scoped,
            optionsLifetime: ServiceLifetime.Scoped
        );
    }

    private static DbConnection CreateDbConnection(DatabaseSettings databaseSettings)
    {
        // The try block also catches the DatabaseConfigurationException thrown inside it, so those
        // exceptions are tagged too.
        try
        {
            string connection = databaseSettings.GetConnectionString();
            if (string.IsNullOrWhiteSpace(connection))
            {
                throw new DatabaseConfigurationException("Could not get database connection string.");
            }

            DbConnection databaseConnection = databaseSettings.DatabaseType switch
            {
                DatabaseType.PostgreSQL => new NpgsqlConnection(connection),
                _ => throw new DatabaseConfigurationException("Invalid database type, unable to establish a database connection.")
            };

            return databaseConnection;
        }
        catch (Exception ex)
        {
            ex.Source = "DatabaseError";
            // A bare throw keeps the original stack trace; only Source is changed, to
            // "DatabaseError".
            throw;
        }
    }
}
