/*
 * Entity Framework Core context for the public server database, which holds user stations and
 * their tokens, virtual queues and their tokens, and banned user stations. Each entity's mapping
 * comes from its own configuration class, applied when the model is built.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Infra.Database.Configurations.PublicServer;

namespace CalleNix.Infra.Commons
{
    public class PublicServerDbContext : DbContext
    {
        /// <summary>
        /// Entity Framework sets these DbSet properties when the context is constructed, so the
        /// setters are needed only for that.
        /// </summary>
        public DbSet<UserStationEntity> UserStations { get; set; }
        public DbSet<UserStationTokenEntity> UserStationTokens { get; set; }
        public DbSet<VirtualQueueEntity> VirtualQueues { get; set; }
        public DbSet<VirtualQueueTokenEntity> VirtualQueueTokens { get; set; }
        public DbSet<BannedUserStationEntity> BannedUserStations { get; set; }

        /// <summary>
        /// Unlike the local settings context, nothing is migrated here: DbMigrationService migrates
        /// this database once at startup, and only when a public address is configured.
        /// </summary>
        public PublicServerDbContext(DbContextOptions<PublicServerDbContext> dbOptions)
            : base(dbOptions)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Each configuration maps one of the sets above; an entity without one would fall back
            // to convention-only mapping.
            modelBuilder.ApplyConfiguration(new UserStationEntityConfiguration());
            modelBuilder.ApplyConfiguration(new UserStationTokenEntityConfiguration());
            modelBuilder.ApplyConfiguration(new VirtualQueueEntityConfiguration());
            modelBuilder.ApplyConfiguration(new VirtualQueueTokenEntityConfiguration());
            modelBuilder.ApplyConfiguration(new BannedUserStationsConfiguration());

            // DbContext's own OnModelCreating adds nothing, so calling it last leaves the
            // configurations above in force.
            base.OnModelCreating(modelBuilder);
        }
    }
}
