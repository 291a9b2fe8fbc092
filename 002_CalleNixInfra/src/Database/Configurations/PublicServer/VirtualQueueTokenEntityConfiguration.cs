/*
 * Maps virtual queue tokens for Entity Framework Core, each tied to one virtual queue through
 * VirtualQueueId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CalleNix.Domain.Models.Entities.PublicServer;

namespace CalleNix.Infra.Database.Configurations.PublicServer
{
    public class VirtualQueueTokenEntityConfiguration : IEntityTypeConfiguration<VirtualQueueTokenEntity>
    {
        public void Configure(EntityTypeBuilder<VirtualQueueTokenEntity> builder)
        {
            builder.HasKey(t => t.Id);
            builder.Property(t => t.Value);

            // ClientCascade deletes only the tokens this context has loaded when their queue is
            // deleted through it; the database itself does not cascade.
            builder.HasOne(t => t.VirtualQueue)
                .WithMany()
                .HasForeignKey(t => t.VirtualQueueId)
                .OnDelete(DeleteBehavior.ClientCascade);
        }
    }
}
