/*
 * Entity Framework context for the local settings database, which holds printer devices and takes
 * their mapping from PrinterDeviceEntityConfiguration.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Models.Entities.LocalSettings;
using CalleNix.Infra.Database.Configurations.LocalSettings;

namespace CalleNix.Infra.Database
{
    public class LocalSettingsDbContext : DbContext
    {
        public DbSet<PrinterDeviceEntity> PrinterDevices { get; set; }

        public LocalSettingsDbContext(DbContextOptions<LocalSettingsDbContext> dbOptions)
            : base(dbOptions)
        {
            // Applies any pending migrations each time a context is built, so the schema is
            // current before the first query runs.
            Database.Migrate();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new PrinterDeviceEntityConfiguration());

            base.OnModelCreating(modelBuilder);
        }
    }
}
