/*
 * Sets the Entity Framework Core mapping for user station entities: an Id key, length limits on
 * the host name, IP address, operating system, MAC address and agent version strings, and a
 * non-nullable LastNpl column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CalleNix.Domain.Models.Entities.PublicServer;

namespace CalleNix.Infra.Database.Configurations.PublicServer
{
    public class UserStationEntityConfiguration : IEntityTypeConfiguration<UserStationEntity>
    {
        public void Configure(EntityTypeBuilder<UserStationEntity> builder)
        {
            builder.HasKey(u => u.Id);
            builder.Property(u => u.HostName).HasMaxLength(255);
            builder.Property(u => u.IpAddress).HasMaxLength(255);
            builder.Property(u => u.OperationalSystem).HasMaxLength(64);
            builder.Property(u => u.MacAddress).HasMaxLength(64);
            builder.Property(u => u.AgentVersion).HasMaxLength(32);
            // Required makes the LastNpl column non-nullable.
            builder.Property(u => u.LastNpl).IsRequired();
        }
    }
}
