/*
 * Rolls back the time-series schema in PostgreSQL through the Entity Framework Core migration
 * builder. It first removes named check constraints from the sample, history and status-record
 * tables, then drops each table in a fixed order. Down runs only when this migration is reverted.
 * Each builder call becomes one SQL statement run in the order written, so the order of calls here
 * is the order in which the database changes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    /// <inheritdoc />
    public partial class InitialPostgreSql : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each DropCheckConstraint becomes an ALTER TABLE ... DROP CONSTRAINT on the named
            // table. PostgreSQL raises an error if no constraint with exactly that name exists,
            // which stops the rollback, so names and table pairs must match the database exactly.
            // This first group removes the Quality checks, one per table.
            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleStatusRecordBinary_Quality",
                table: "TimeSeriesDataSampleStatusRecordBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleStatusRecordDouble_Quality",
                table: "TimeSeriesDataSampleStatusRecordDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleStatusRecordBinary_Quality",
                table: "TimeSeriesForecastDataSampleStatusRecordBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleStatusRecordDouble_Quality",
                table: "TimeSeriesForecastDataSampleStatusRecordDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleBinary_Quality",
                table: "TimeSeriesForecastDataSampleBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleDouble_Quality",
                table: "TimeSeriesForecastDataSampleDouble");

            // For the plain sample tables, only TimeSeriesDataSampleDouble has its Quality and
            // Status checks removed by name here. TimeSeriesDataSampleBinary has no named drop in
            // any group, but its table is still dropped below.
            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleDouble_Quality",
                table: "TimeSeriesDataSampleDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleHistoryBinary_Quality",
                table: "TimeSeriesDataSampleHistoryBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleHistoryDouble_Quality",
                table: "TimeSeriesDataSampleHistoryDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleHistoryBinary_Quality",
                table: "TimeSeriesForecastDataSampleHistoryBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleHistoryDouble_Quality",
                table: "TimeSeriesForecastDataSampleHistoryDouble");

            // The Status checks are removed from the same eleven tables as the Quality checks
            // above, again one statement per table.
            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleStatusRecordBinary_Status",
                table: "TimeSeriesDataSampleStatusRecordBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleStatusRecordDouble_Status",
                table: "TimeSeriesDataSampleStatusRecordDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleStatusRecordBinary_Status",
                table: "TimeSeriesForecastDataSampleStatusRecordBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleStatusRecordDouble_Status",
                table: "TimeSeriesForecastDataSampleStatusRecordDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleBinary_Status",
                table: "TimeSeriesForecastDataSampleBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleDouble_Status",
                table: "TimeSeriesForecastDataSampleDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleDouble_Status",
                table: "TimeSeriesDataSampleDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleHistoryBinary_Status",
                table: "TimeSeriesDataSampleHistoryBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleHistoryDouble_Status",
                table: "TimeSeriesDataSampleHistoryDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleHistoryBinary_Status",
                table: "TimeSeriesForecastDataSampleHistoryBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleHistoryDouble_Status",
                table: "TimeSeriesForecastDataSampleHistoryDouble");

            // ChangeType checks are dropped only from the four History tables, the Binary and
            // Double variants of both the plain and the forecast history.
            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleHistoryBinary_ChangeType",
                table: "TimeSeriesDataSampleHistoryBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesDataSampleHistoryDouble_ChangeType",
                table: "TimeSeriesDataSampleHistoryDouble");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleHistoryBinary_ChangeType",
                table: "TimeSeriesForecastDataSampleHistoryBinary");

            migrationBuilder.DropCheckConstraint(
                name: "CK_TimeSeriesForecastDataSampleHistoryDouble_ChangeType",
                table: "TimeSeriesForecastDataSampleHistoryDouble");

            // Tables are dropped only after all the named constraints are gone. PostgreSQL refuses
            // to drop a table that another table's foreign key still references, unless cascade is
            // used. A table therefore has to stay below any table whose foreign keys point to it,
            // and moving a drop higher can make the rollback fail partway.
            migrationBuilder.DropTable(
                name: "TimeSeriesDataSampleBinary");

            migrationBuilder.DropTable(
                name: "TimeSeriesDataSampleDouble");

            migrationBuilder.DropTable(
                name: "TimeSeriesDataSampleHistoryBinary");

            migrationBuilder.DropTable(
                name: "TimeSeriesDataSampleHistoryDouble");

            migrationBuilder.DropTable(
                name: "TimeSeriesDataSampleStatusRecordBinary");

            migrationBuilder.DropTable(
                name: "TimeSeriesDataSampleStatusRecordDouble");

            // The forecast sample, history and status-record tables are dropped before the
            // forecast tables themselves at TimeSeriesForecastBinary and TimeSeriesForecastDouble
            // further down.
            migrationBuilder.DropTable(
                name: "TimeSeriesForecastDataSampleBinary");

            migrationBuilder.DropTable(
                name: "TimeSeriesForecastDataSampleDouble");

            migrationBuilder.DropTable(
                name: "TimeSeriesForecastDataSampleHistoryBinary");

            migrationBuilder.DropTable(
                name: "TimeSeriesForecastDataSampleHistoryDouble");

            migrationBuilder.DropTable(
                name: "TimeSeriesForecastDataSampleStatusRecordBinary");

            migrationBuilder.DropTable(
                name: "TimeSeriesForecastDataSampleStatusRecordDouble");

            // This comment table goes ahead of both DataSampleComment and TimeSeriesInstance,
            // which are dropped later in the sequence.
            migrationBuilder.DropTable(
                name: "TimeSeriesInstanceDataSampleComment");

            // The two forecast tables follow all the forecast sample, history and status-record
            // tables already dropped above.
            migrationBuilder.DropTable(
                name: "TimeSeriesForecastBinary");

            migrationBuilder.DropTable(
                name: "TimeSeriesForecastDouble");

            // DataSampleComment is dropped only after TimeSeriesInstanceDataSampleComment is gone.
            migrationBuilder.DropTable(
                name: "DataSampleComment");

            // TimeSeriesInstance is dropped after every sample, forecast and comment table above
            // it.
            migrationBuilder.DropTable(
                name: "TimeSeriesInstance");

            // TimeSeriesDataContainer is dropped after TimeSeriesInstance. Swapping these two
            // would change which table still exists when the other is removed.
            migrationBuilder.DropTable(
                name: "TimeSeriesDataContainer");

            // DataSampleHistorizationOption is dropped last, so every other table in this rollback
            // is already gone when it is removed.
            migrationBuilder.DropTable(
                name: "DataSampleHistorizationOption");
        }
    }
}
