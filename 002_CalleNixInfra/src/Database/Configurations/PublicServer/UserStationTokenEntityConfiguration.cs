/*
 * Maps user station tokens for Entity Framework Core, each pointing to one virtual queue and one
 * user station through foreign keys. With NoAction, the database does not remove referencing token
 * rows when a queue or station is deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CalleNix.Domain.Models.Entities.PublicServer;

namespace CalleNix.Infra.Database.Configurations.PublicServer
{
    internal class UserStationTokenEntityConfiguration : IEntityTypeConfiguration<UserStationTokenEntity>
    {
        public void Configure(EntityTypeBuilder<UserStationTokenEntity> builder)
        {
            builder.HasKey(x => x.Id);

            // WithMany with no argument means the queue has no collection of tokens to navigate
            // back.
            builder.HasOne(x => x.VirtualQueue)
                .WithMany()
                .HasForeignKey(x => x.VirtualQueueId)
                .OnDelete(DeleteBehavior.NoAction);

            builder.HasOne(x => x.UserStation)
                .WithMany()
                .HasForeignKey(x => x.UserStationId)
                .OnDelete(DeleteBehavior.NoAction);

            // Token is mapped by convention, with no length or nullability settings.
            builder.Property(x => x.Token);
        }
    }
}
