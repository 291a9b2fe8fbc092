/*
 * Describes to Entity Framework Core the database model recorded for LocalSettingsDbContext. The
 * model holds one entity, stored in a PrinterDevices table with SQLite column types. BuildModel
 * only declares the model's shape and touches no database. When a new migration is added, EF Core
 * compares this recorded model with the context's current model to work out what must change, so
 * editing it by hand alters the next computed migration, not the existing tables.
 */
#pragma warning disable
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

namespace CalleNix.Infra.Migrations;

/// <summary>
/// This attribute ties the snapshot to LocalSettingsDbContext; without it EF Core cannot match the
/// snapshot to that context when it computes migrations.
/// </summary>
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CalleNix.Infra.Database.LocalSettingsDbContext))]
class LocalSettingsDbContextModelSnapshot : Microsoft.EntityFrameworkCore.Infrastructure.ModelSnapshot
{
    protected override void BuildModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        // Records the EF Core version in the model's annotations only; it creates no column or
        // table.
        modelBuilder
            .HasAnnotation("ProductVersion", "8.0.8");
        
        // The entity is named by string rather than by CLR type, so the snapshot still builds even
        // if that class is renamed or moved.
        modelBuilder.Entity("CalleNix.Domain.Models.Entities.LocalSettings.PrinterDeviceEntity", b =>
            {
                // With an int key and ValueGeneratedOnAdd, SQLite assigns Id on insert; a new
                // entity still holding 0 gets its real value after saving.
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");
                
                // IsRequired makes a TEXT column NOT NULL, so saving a printer whose CheckSum is
                // null fails in the database.
                b.Property<string>("CheckSum")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                // SQLite has no boolean type, so each bool is stored as INTEGER 0 or 1; a
                // non-nullable bool like this one maps to a NOT NULL column.
                b.Property<bool>("ConfigurePcl6SamsungDriver")
                    .HasColumnType("INTEGER");
                
                // A bool? column also accepts NULL, giving a third state beside 0 and 1.
                b.Property<bool?>("DisableAdvancedPrintingFeatures")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("DisableBiDirectional")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("DisableDuplexAdjust")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("DisableEcoToner")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("DisableParser")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("EnableAccounting")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("EnableForceBlackonlyPjl")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("EnableGrayscaleAsColor")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("EnableSecurePrint")
                    .HasColumnType("INTEGER");
                
                b.Property<string>("Firmware")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                b.Property<string>("ForceColor")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                b.Property<bool?>("ForceDuplexConversion")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("ForceMonoConversion")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("ForceSecurity")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("ForcedOldPCLXLConversion")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("ForcedPostscriptRasterConversion")
                    .HasColumnType("INTEGER");
                
                b.Property<bool?>("InsertOnBlankPage")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("IsColor")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("IsCopier")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("IsDuplex")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("IsFax")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("IsLargeMedia")
                    .HasColumnType("INTEGER");
                
                b.Property<bool>("IsScan")
                    .HasColumnType("INTEGER");
                
                // SQLite has no date type, so EF Core stores DateTime values as TEXT.
                b.Property<DateTime>("LastSync")
                    .HasColumnType("TEXT");
                
                b.Property<DateTime>("LastUsbSync")
                    .HasColumnType("TEXT");
                
                b.Property<string>("MacAddress")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                b.Property<string>("Manufacturer")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                b.Property<string>("Model")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                b.Property<string>("NetworkAddress")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                b.Property<bool?>("RemoveWhitespaceEnabled")
                    .HasColumnType("INTEGER");
                
                b.Property<string>("SerialNumber")
                    .IsRequired()
                    .HasColumnType("TEXT");
                
                // int? allows NULL here, unlike the NOT NULL integer columns such as Type.
                b.Property<int?>("TagBorderOffset")
                    .HasColumnType("INTEGER");
                
                b.Property<int>("Type")
                    .HasColumnType("INTEGER");
                
                b.Property<int?>("XLSInsertionMode")
                    .HasColumnType("INTEGER");
                
                // Id is the primary key.
                b.HasKey("Id");
                
                // The alternate key puts a unique constraint on Name, so saving two printers with
                // the same name fails. EF Core also treats Name as a key, so it cannot be changed
                // after the row is saved.
                b.HasAlternateKey("Name");
                
                // Maps the entity to the PrinterDevices table.
                b.ToTable("PrinterDevices");
            });
#pragma warning restore 612, 618
    }
}
