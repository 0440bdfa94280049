#pragma warning disable 0618

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Lordetro.Em2s.TimeSeries.PostgreSql;

#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    [DbContext(typeof(PostgreSqlTimeSeriesContext))]
    [Migration("20230503101354_InitialPostgreSql")]
    public partial class InitialPostgreSql : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "timeSeriesIntegerValues",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    created_time = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    updated_time = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_data_sample_history_doubles", x => new { x.instance_id, x.time });
                    table.ForeignKey(
                        name: "FK_TimeSeriesDataSampleHistoryDouble_TimeSeriesInstance",
                        column: x => x.instance_id,
                        principalTable: "TimeSeriesInstance",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "specific_entity_projects",
                columns: table => new
                {
                    entity_id = table.Column<int>(type: "integer", nullable: false),
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    data = table.Column<string>(type: "jsonb", nullable: true),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: true),
                    status = table.Column<int>(type: "integer", nullable: true),
                    created_by_id = table.Column<int>(type: "integer", nullable: true),
                    created_on = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    last_modified_by_id = table.Column<int>(type: "integer", nullable: true),
                    last_modifed_on = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    owner_id = table.Column<int>(type: "integer", nullable: true),
                    is_automatically_created = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_specific_entity_projects", x => x.id);
                });

            migrationBuilder.InsertData(
                table: "project_type",
                columns: new[] { "code", "created_by_id", "created_on", "data", "default_project_template_id", "description", "is_deleted", "last_modified_by_id", "last_modifed_on", "name", "owner_id", "status" },
                values: new object[] { -20, null, null, null, null, null, null, null, null, "Bilan des consommations", null, 1 });

            migrationBuilder.InsertData(
                table: "time_series_type",
                columns: new[] { "code", "created_by_id", "created_on", "data", "default_formula", "default_metadata", "have_time_serie_calcul_method", "have_time_serie_formula", "is_deleted", "is_value_calculated_with_formula", "last_modified_by_id", "last_modifed_on", "name", "owner_id", "status" },
                values: new object[,]
                {
                    { -15, null, null, null, "(:calculatedVentilationCoefficient,Sum)", null, false, false, null, false, null, null, "coefficient à utiliser pour la ventilation", null, 1 },
                    { -14, null, null, null, "(:invoicedQuantity,Sum)/(:energyContentFactorValue,Sum)", null, false, false, null, true, null, null, "Energie facturée", null, 1 },
                    { -13, null, null, null, "(:billingEnergyAllowance,Sum) - (:billSiteEnergyConsumptionAfterAdjustment,Sum)", null, false, false, null, true, null, null, "Solde", null, 1 },
                    { -12, null, null, null, "(:billingEnergyAllowance,Sum)", null, false, false, null, false, null, null, "Droits à consommer", null, 1 },
                    { -11, null, null, null, "(:billSiteEnergyConsumptionAfterAdjustment,Sum)", null, false, false, null, true, null, null, "Consommation nettoyée", null, 1 },
                    { -10, null, null, null, "(:billSiteEnergyConsumptionBeforeAdjustment,Sum)*(:energyDeliveryEfficiencyPercentage,Sum)/100", null, false, false, null, true, null, null, "Réglages", null, 1 },
                    { -9, null, null, null, "(:billSiteEnergyConsumptionBeforeAdjustment,Sum) + (:calculatedEnergyVentilation,Sum)", null, false, false, null, true, null, null, "Consommation post-ventilation", null, 1 },
                    { -8, null, null, null, "(:billingEnergyAllowance,Sum) - (:consumptionBeforeAdjustment,Sum)", null, false, false, null, true, null, null, "Variation Conso/Droits", null, 1 },
                    { -7, null, null, null, "(:billSiteEnergyConsumptionVatExcluded,Sum)/(:billSiteEnergyConsumptionVatIncluded,Sum)", null, false, false, null, false, null, null, "Coefficient TVA", null, 1 },
                    { -6, null, null, null, "(:billSiteEnergyAmountBeforeTaxes,Sum)/(:billingSiteDaysCount,Sum)", null, false, false, null, true, null, null, "Coût journalier (avg)", null, 1 },
                    { -5, null, null, null, "(:energyConsumptionVariationIncludeEfficiency,Sum)", null, false, false, null, false, null, null, "Variation à utiliser", null, 1 },
                    { -4, null, null, null, "(:billingMonthlyMaximumPeak,Avg)/(:billingMonthlySubscribedPower,Avg)", null, false, false, null, true, null, null, "Ratio pointe (avg)", null, 1 },
                    { -3, null, null, null, "(:billingMonthlyMaximumPeak,Sum) - (:billPeakPointAfterAdjustment,Sum)", null, false, false, null, false, null, null, "Solde", null, 1 },
                    { -2, null, null, null, "(:billingMonthlyMaximumPeak,Sum)", null, false, false, null, false, null, null, "Droits à pointe", null, 1 },
                    { -1, null, null, null, "(:billPeakPointAfterAdjustment,Sum) ", null, false, false, null, false, null, null, "Pointe", null, 1 },
                    { 0, null, null, null, null, null, false, false, null, false, null, null, null, null, 1 }
                });

            migrationBuilder.CreateIndex(
                name: "IX_timeSeriesIntegerValues_instance_id_time",
                table: "timeSeriesIntegerValues",
                columns: new[] { "instance_id", "time" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "timeSeriesIntegerValues");

            migrationBuilder.DropTable(
                name: "specific_entity_projects");

            migrationBuilder.DeleteData(
                table: "project_type",
                keyColumn: "code",
                keyValue: -20);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -15);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -14);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -13);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -12);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -11);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -10);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -9);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -8);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -7);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -6);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -5);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -4);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -3);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -2);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: -1);

            migrationBuilder.DeleteData(
                table: "time_series_type",
                keyColumn: "code",
                keyValue: 0);
        }
    }
}
