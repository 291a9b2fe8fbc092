/*
 * Creates the PostgreSQL schema for user stations, virtual queues, the tokens that tie them
 * together and the list of banned stations, and removes it again on rollback. Up creates the
 * tables that others reference before the tables that point at them, then indexes the foreign-key
 * columns. Down drops them in the opposite dependency order, since a table still referenced by a
 * foreign key cannot be dropped.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CalleNix.Infra.Migrations.PublicServerDb
{
    /// <inheritdoc />
    public partial class InitialPublicServer : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Keyed by StrongName alone with no foreign key, so a station can be listed here
            // whether or not a UserStations row exists for it, and each StrongName appears at most
            // once.
            migrationBuilder.CreateTable(
                name: "BannedUserStations",
                columns: table => new
                {
                    StrongName = table.Column<Guid>(type: "uuid", nullable: false),
                    Banned = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BannedUserStations", x => x.StrongName);
                });

            // Text columns are bounded varchar: PostgreSQL rejects a value longer than its limit
            // rather than cutting it, so a 300-character host name fails against the 255 limit.
            // LastNpl is stored as timestamp with time zone.
            migrationBuilder.CreateTable(
                name: "UserStations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    HostName = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    IpAddress = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    MacAddress = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    OperationalSystem = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    AgentVersion = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    LastNpl = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserStations", x => x.Id);
                });

            // Created before both token tables, which reference its Id.
            migrationBuilder.CreateTable(
                name: "VirtualQueues",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    RealQueueName = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    VirtualQueueName = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    Orphaned = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VirtualQueues", x => x.Id);
                });

            // Each token row points to one virtual queue and one user station, and both references
            // are required. No delete action is given, so a station or queue that still has tokens
            // can't be deleted until those tokens are removed.
            migrationBuilder.CreateTable(
                name: "UserStationTokens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    VirtualQueueId = table.Column<Guid>(type: "uuid", nullable: false),
                    UserStationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Token = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserStationTokens", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserStationTokens_UserStations_UserStationId",
                        column: x => x.UserStationId,
                        principalTable: "UserStations",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_UserStationTokens_VirtualQueues_VirtualQueueId",
                        column: x => x.VirtualQueueId,
                        principalTable: "VirtualQueues",
                        principalColumn: "Id");
                });

            // Tokens that belong to a virtual queue alone, with no station; several rows may point
            // to the same queue.
            migrationBuilder.CreateTable(
                name: "VirtualQueueTokens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    VirtualQueueId = table.Column<Guid>(type: "uuid", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VirtualQueueTokens", x => x.Id);
                    table.ForeignKey(
                        name: "FK_VirtualQueueTokens_VirtualQueues_VirtualQueueId",
                        column: x => x.VirtualQueueId,
                        principalTable: "VirtualQueues",
                        principalColumn: "Id");
                });

            // PostgreSQL does not index foreign-key columns by itself, so each one gets an index;
            // this keeps joins, and the checks made when a referenced station or queue is deleted,
            // from scanning the whole token table.
            migrationBuilder.CreateIndex(
                name: "IX_UserStationTokens_UserStationId",
                table: "UserStationTokens",
                column: "UserStationId");

            migrationBuilder.CreateIndex(
                name: "IX_UserStationTokens_VirtualQueueId",
                table: "UserStationTokens",
                column: "VirtualQueueId");

            migrationBuilder.CreateIndex(
                name: "IX_VirtualQueueTokens_VirtualQueueId",
                table: "VirtualQueueTokens",
                column: "VirtualQueueId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // BannedUserStations has no relations, so it can be dropped at any point in this
            // sequence.
            migrationBuilder.DropTable(
                name: "BannedUserStations");

            // Both token tables go before UserStations and VirtualQueues, whose rows they
            // reference.
            migrationBuilder.DropTable(
                name: "UserStationTokens");

            migrationBuilder.DropTable(
                name: "VirtualQueueTokens");

            migrationBuilder.DropTable(
                name: "UserStations");

            // VirtualQueues is dropped last, once neither token table refers to it any more.
            migrationBuilder.DropTable(
                name: "VirtualQueues");
        }
    }
}
