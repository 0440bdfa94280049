using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PostgreSqlTimeSeriesContext))]
    [Migration("20230503101354_InitialPostgreSql")]
    public class InitialPostgreSql : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The four status tables share one shape, one per value kind. Status is part of the
            // key, so a single instance and time can hold several distinct statuses, but the same
            // status only once.
            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_binaries",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    status = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_binaries", x => new { x.instance_id, x.time, x.status });
                });

            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_doubles",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    status = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_doubles", x => new { x.instance_id, x.time, x.status });
                });

            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_geometries",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    status = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_geometries", x => new { x.instance_id, x.time, x.status });
                });

            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_texts",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    status = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_texts", x => new { x.instance_id, x.time, x.status });
                });

            // Created before the link tables because their foreign keys point at this table.
            migrationBuilder.CreateTable(
                name: "time_series_identifiers",
                columns: table => new
                {
                    identifier = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // Identifiers are unrestricted text, compared as PostgreSQL text, so values
                    // differing only in case or trailing spaces are separate series.
                    table.PrimaryKey("pk_time_series_identifiers", x => x.identifier);
                });

            // Link table tying a binaries instance_id to a series identifier. The key on both
            // columns allows one instance to belong to several series, each pairing once. Table
            // and constraint names are cut and end in "~" because PostgreSQL keeps only the first
            // 63 bytes of an identifier; the drop and index steps must use the same cut names.
            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_binaries_time_series_iden~",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time_series_identifier = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_binaries_time_ser", x => new { x.instance_id, x.time_series_identifier });
                    // Deleting a row from time_series_identifiers deletes its link rows here too.
                    // The status rows themselves carry no key to either table, so they stay.
                    table.ForeignKey(
                        name: "fk_time_series_data_sample_status_record_binaries_time_series_",
                        column: x => x.time_series_identifier,
                        principalTable: "time_series_identifiers",
                        principalColumn: "identifier",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_doubles_time_series_identi~",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time_series_identifier = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_doubles_time_se", x => new { x.instance_id, x.time_series_identifier });
                    table.ForeignKey(
                        name: "fk_time_series_data_sample_status_record_doubles_time_series_i",
                        column: x => x.time_series_identifier,
                        principalTable: "time_series_identifiers",
                        principalColumn: "identifier",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_geometries_time_series_id~",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time_series_identifier = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_geometries_time", x => new { x.instance_id, x.time_series_identifier });
                    table.ForeignKey(
                        name: "fk_time_series_data_sample_status_record_geometries_time_serie",
                        column: x => x.time_series_identifier,
                        principalTable: "time_series_identifiers",
                        principalColumn: "identifier",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "time_series_data_sample_status_record_texts_time_series_identif~",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time_series_identifier = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_status_record_texts_time_ser", x => new { x.instance_id, x.time_series_identifier });
                    table.ForeignKey(
                        name: "fk_time_series_data_sample_status_record_texts_time_series_ide",
                        column: x => x.time_series_identifier,
                        principalTable: "time_series_identifiers",
                        principalColumn: "identifier",
                        onDelete: ReferentialAction.Cascade);
                });

            // The link key starts with instance_id, so lookups and cascade deletes by series
            // identifier alone need this separate index.
            migrationBuilder.CreateIndex(
                name: "ix_time_series_data_sample_status_record_binaries_time_seri~",
                table: "time_series_data_sample_status_record_binaries_time_series_iden~",
                column: "time_series_identifier");

            // Same as the binaries index: speeds lookups by series and cascade deletes.
            migrationBuilder.CreateIndex(
                name: "ix_time_series_data_sample_status_record_doubles_time_series~",
                table: "time_series_data_sample_status_record_doubles_time_series_identi~",
                column: "time_series_identifier");

            // Same as the binaries index: speeds lookups by series and cascade deletes.
            migrationBuilder.CreateIndex(
                name: "ix_time_series_data_sample_status_record_geometries_time_ser~",
                table: "time_series_data_sample_status_record_geometries_time_series_id~",
                column: "time_series_identifier");

            // Same as the binaries index: speeds lookups by series and cascade deletes.
            migrationBuilder.CreateIndex(
                name: "ix_time_series_data_sample_status_record_texts_time_series_i~",
                table: "time_series_data_sample_status_record_texts_time_series_identif~",
                column: "time_series_identifier");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops each status table, then its link table. The link tables only depend on
            // time_series_identifiers, so this order among them is free. Their indexes and keys go
            // with the tables.
            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_binaries");
            
            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_binaries_time_series_iden~");

            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_doubles");

            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_doubles_time_series_identi~");

            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_geometries");

            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_geometries_time_series_id~");

            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_texts");

            migrationBuilder.DropTable(
                name: "time_series_data_sample_status_record_texts_time_series_identif~");

            // Dropped last because the four link tables hold foreign keys to it; dropping it
            // earlier would fail while those keys still exist.
            migrationBuilder.DropTable(
                name: "time_series_identifiers");
        }
    }
}
