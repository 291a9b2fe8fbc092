/*
 * Creates, in SQLite, the local table that holds one row per printer with its capabilities,
 * per-printer options, checksum and sync times, and drops it again on rollback. Entity Framework
 * runs Up when the database is brought to this migration and Down when it is rolled back past it,
 * so the two must stay exact inverses.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CalleNix.Infra.Migrations
{
    /// <inheritdoc />
    public partial class InitialLocalSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite has no boolean or date type, so the bool columns are stored as INTEGER (0 or
            // 1) and the DateTime columns as TEXT. Options declared nullable keep three states, so
            // a row can hold no value at all rather than false, while the non-nullable columns can
            // never hold NULL. The Sqlite:Autoincrement annotation emits AUTOINCREMENT, so SQLite
            // does not hand the id of a deleted row to a new one.
            migrationBuilder.CreateTable(
                name: "PrinterDevices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    NetworkAddress = table.Column<string>(type: "TEXT", nullable: false),
                    MacAddress = table.Column<string>(type: "TEXT", nullable: false),
                    Manufacturer = table.Column<string>(type: "TEXT", nullable: false),
                    Model = table.Column<string>(type: "TEXT", nullable: false),
                    Firmware = table.Column<string>(type: "TEXT", nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    ForceColor = table.Column<string>(type: "TEXT", nullable: false),
                    EnableSecurePrint = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsColor = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDuplex = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCopier = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsScan = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsFax = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsLargeMedia = table.Column<bool>(type: "INTEGER", nullable: false),
                    DisableEcoToner = table.Column<bool>(type: "INTEGER", nullable: false),
                    ConfigurePcl6SamsungDriver = table.Column<bool>(type: "INTEGER", nullable: false),
                    EnableAccounting = table.Column<bool>(type: "INTEGER", nullable: true),
                    DisableAdvancedPrintingFeatures = table.Column<bool>(type: "INTEGER", nullable: true),
                    EnableGrayscaleAsColor = table.Column<bool>(type: "INTEGER", nullable: true),
                    DisableDuplexAdjust = table.Column<bool>(type: "INTEGER", nullable: true),
                    ForcedOldPCLXLConversion = table.Column<bool>(type: "INTEGER", nullable: true),
                    RemoveWhitespaceEnabled = table.Column<bool>(type: "INTEGER", nullable: true),
                    EnableForceBlackonlyPjl = table.Column<bool>(type: "INTEGER", nullable: true),
                    ForcedPostscriptRasterConversion = table.Column<bool>(type: "INTEGER", nullable: true),
                    InsertOnBlankPage = table.Column<bool>(type: "INTEGER", nullable: true),
                    ForceMonoConversion = table.Column<bool>(type: "INTEGER", nullable: true),
                    ForceDuplexConversion = table.Column<bool>(type: "INTEGER", nullable: true),
                    DisableParser = table.Column<bool>(type: "INTEGER", nullable: true),
                    ForceSecurity = table.Column<bool>(type: "INTEGER", nullable: true),
                    DisableBiDirectional = table.Column<bool>(type: "INTEGER", nullable: true),
                    TagBorderOffset = table.Column<int>(type: "INTEGER", nullable: true),
                    XLSInsertionMode = table.Column<int>(type: "INTEGER", nullable: true),
                    CheckSum = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    LastSync = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastUsbSync = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Rows are identified by the autoincremented Id, which grows with each insert;
                    // because of AUTOINCREMENT, an id freed by a delete is not given out again.
                    table.PrimaryKey("PK_PrinterDevices", x => x.Id);
                    // Name must be unique across rows: inserting a printer, or renaming one, to a
                    // name already stored fails with a constraint error, so two queues of the same
                    // name can't both be kept. As an alternate key, Name can also serve as the
                    // target of a relationship.
                    table.UniqueConstraint("AK_PrinterDevices_Name", x => x.Name);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes every stored printer with it; nothing is copied elsewhere
            // first, so rolling back this migration loses all local printer data.
            migrationBuilder.DropTable(
                name: "PrinterDevices");
        }
    }
}
