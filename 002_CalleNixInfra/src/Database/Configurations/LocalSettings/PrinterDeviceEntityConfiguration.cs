/*
 * Maps PrinterDeviceEntity to its EF Core table. Id is the primary key, Name is an alternate key
 * and CheckSum is required, while the remaining properties are mapped by EF Core's default
 * conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using CalleNix.Domain.Models.Entities.LocalSettings;

namespace CalleNix.Infra.Database.Configurations.LocalSettings;

#pragma warning disable CA1062
// ReSharper disable once UnusedType.Global
internal class PrinterDeviceEntityConfiguration : IEntityTypeConfiguration<PrinterDeviceEntity>
{
	public void Configure(EntityTypeBuilder<PrinterDeviceEntity> builder)
	{
		builder.HasKey(p => p.Id);
		// An alternate key makes Name unique and non-nullable, and it lets other entities
		// reference a printer by name.
		builder.HasAlternateKey(p => p.Name);

		builder.Property(p => p.CheckSum).IsRequired();
		// Listing these properties adds no constraints; each keeps the nullability and column type
		// that EF Core infers from its CLR type.
		builder.Property(p => p.NetworkAddress);
		builder.Property(p => p.MacAddress);
		builder.Property(p => p.Manufacturer);
		builder.Property(p => p.Model);
		builder.Property(p => p.Firmware);
		builder.Property(p => p.SerialNumber);
		builder.Property(p => p.ForceColor);
		builder.Property(p => p.EnableSecurePrint);
		builder.Property(p => p.IsColor);
		builder.Property(p => p.IsCopier);
		builder.Property(p => p.IsDuplex);
		builder.Property(p => p.IsScan);
		builder.Property(p => p.IsFax);
		builder.Property(p => p.IsLargeMedia);
		builder.Property(p => p.DisableEcoToner);
		builder.Property(p => p.ConfigurePcl6SamsungDriver);
		builder.Property(p => p.EnableAccounting);
		builder.Property(p => p.DisableAdvancedPrintingFeatures);
		builder.Property(p => p.EnableGrayscaleAsColor);
		builder.Property(p => p.DisableDuplexAdjust);
		builder.Property(p => p.ForcedOldPCLXLConversion);
		builder.Property(p => p.RemoveWhitespaceEnabled);
		builder.Property(p => p.EnableForceBlackonlyPjl);
		builder.Property(p => p.ForcedPostscriptRasterConversion);
		builder.Property(p => p.InsertOnBlankPage);
		builder.Property(p => p.ForceMonoConversion);
		builder.Property(p => p.ForceDuplexConversion);
		builder.Property(p => p.DisableParser);
		builder.Property(p => p.ForceSecurity);
		builder.Property(p => p.DisableBiDirectional);
		builder.Property(p => p.TagBorderOffset);
		builder.Property(p => p.XLSInsertionMode);

		// Type and the two sync timestamps are mapped the same way, with no explicit constraints.
		builder.Property(p => p.Type);
		builder.Property(p => p.LastSync);
		builder.Property(p => p.LastUsbSync);
	}
}
#pragma warning restore CA1062
