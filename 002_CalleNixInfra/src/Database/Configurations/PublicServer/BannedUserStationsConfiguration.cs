/*
 * Maps banned user station entities for Entity Framework Core, keyed by strong name with a
 * non-nullable Banned column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CalleNix.Domain.Models.Entities.PublicServer;

namespace CalleNix.Infra.Database.Configurations.PublicServer
{
    public class BannedUserStationsConfiguration : IEntityTypeConfiguration<BannedUserStationEntity>
    {
        public void Configure(EntityTypeBuilder<BannedUserStationEntity> builder)
        {
            // Strong name is the key, so each value can appear on only one row.
            builder.HasKey(b => b.StrongName);
            builder.Property(v => v.Banned).IsRequired();
        }
    }
}
