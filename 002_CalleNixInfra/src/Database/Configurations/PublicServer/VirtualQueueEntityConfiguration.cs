/*
 * Maps virtual queue entities for Entity Framework Core with an Id key, 255-character limits on
 * the real and virtual queue names, and a non-nullable Orphaned column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CalleNix.Domain.Models.Entities.PublicServer;

namespace CalleNix.Infra.Database.Configurations.PublicServer
{
    public class VirtualQueueEntityConfiguration : IEntityTypeConfiguration<VirtualQueueEntity>
    {
        public void Configure(EntityTypeBuilder<VirtualQueueEntity> builder)
        {
            builder.HasKey(v => v.Id);
            builder.Property(v => v.RealQueueName).HasMaxLength(255);
            builder.Property(v => v.VirtualQueueName).HasMaxLength(255);
            // Every row must store an Orphaned value.
            builder.Property(v => v.Orphaned).IsRequired();
        }
    }
}
