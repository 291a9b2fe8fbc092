/*
 * Brings two Entity Framework Core databases up to date with the migrations built into the
 * program. The local settings database is migrated on every run of ExecuteInternalAsync, and the
 * public server database only when the agent settings have a public address. Each step uses its
 * own service scope, so its DbContext is disposed when that step ends. The work runs synchronously
 * and returns an already completed task. A failure in one step is logged and swallowed, so the
 * public server step is still tried after the local one fails.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Database;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{

    public class DbMigrationService : TorrelioBackgroundService
    {
        /// <summary>
        /// Creates a fresh scope for each migration step; the DbContexts are resolved from that
        /// scope instead of being held by this service.
        /// </summary>
        private readonly IServiceScopeFactory scopeFactory;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        public DbMigrationService(IServiceScopeFactory scopeFactory, IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.scopeFactory = scopeFactory;
            this.agentSettings = agentSettings;
        }

        protected override Task ExecuteInternalAsync(CancellationToken cToken)
        {
            MigrateLocalSettingsDb(cToken);
            // The address is read once per run, so a public address set afterwards does not
            // trigger this migration.
            if (agentSettings.CurrentValue.PublicAddress is not null)
            {
                MigratePublicServerDb(cToken);
            }
            return Task.CompletedTask;
        }

        private void MigrateLocalSettingsDb(CancellationToken cToken)
        {
            try
            {
                Log.Debug("Migrating LocalSettings database");
                using var scope = scopeFactory.CreateScope();
                var dbContext = scope.ServiceProvider.GetRequiredService<LocalSettingsDbContext>();
                // Compares the migrations in the assembly with those recorded in the database's
                // history table; MigrateAsync is skipped when none are pending.
                var hasPendingMigrations = dbContext.Database.GetPendingMigrations().Any();
                if (hasPendingMigrations)
                {
                    // Blocks on the migration; cancellation stops the wait but is caught below
                    // with every other failure and logged as an error.
                    dbContext.Database.MigrateAsync(cToken).Wait(cToken);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error migrating LocalSettings database");
            }
        }
        

        private void MigratePublicServerDb(CancellationToken cToken)
        {
            try
            {
                Log.Debug("Migrating PublicServer database");
                using var scope = scopeFactory.CreateScope();
                var dbContext = scope.ServiceProvider.GetRequiredService<PublicServerDbContext>();
                var hasPendingMigrations = dbContext.Database.GetPendingMigrations().Any();
                if (hasPendingMigrations)
                {
                    dbContext.Database.MigrateAsync(cToken).Wait(cToken);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error migrating PublicServer database");
            }
        }
    }
}
