/*
 * Builds one SQL script of ALTER TABLE statements that add CHECK constraints. For each listed
 * table it limits quality and status to fixed value sets, and tables whose name contains History
 * also get a change_type check. The last statement requires a non-blank data container name.
 */
using System.Text;

// ReSharper disable once CheckNamespace
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Programmability;

public class Constraints
{
    // ReSharper disable once InconsistentNaming
    private static readonly string[] TimeSeriesTablesName = [
                "TimeSeriesDataSampleStatusRecordBinary",
                "TimeSeriesDataSampleStatusRecordDouble",
                "TimeSeriesForecastDataSampleStatusRecordBinary",
                "TimeSeriesForecastDataSampleStatusRecordDouble",
                "TimeSeriesForecastDataSampleBinary",
                "TimeSeriesForecastDataSampleDouble",
                "TimeSeriesDataSampleDouble",
                "TimeSeriesDataSampleBinary",
                "TimeSeriesDataSampleHistoryBinary",
                "TimeSeriesDataSampleHistoryDouble",
                "TimeSeriesForecastDataSampleHistoryBinary",
                "TimeSeriesForecastDataSampleHistoryDouble"
            ];

    internal static string AddConstraint()
    {
        // The closing TRIM check rejects a container name that is empty or made only of spaces.
        StringBuilder sb = new();

        // Add constraint to TimeSeries tables
        foreach (string tableName in TimeSeriesTablesName)
        {
            // Constraint names follow CK_<table>_<column>, so running the script a second time
            // fails on names that already exist.
            sb.AppendLine($"ALTER TABLE \"{tableName}\" ADD CONSTRAINT \"CK_{tableName}_Quality\" CHECK (quality IN  (0, 1, 2, 3));");
            sb.AppendLine($"ALTER TABLE \"{tableName}\" ADD CONSTRAINT \"CK_{tableName}_Status\" CHECK (status IN (50, 100, 150, 200));");
            // Contains is case-sensitive. The four History tables in the list match, so each gets
            // a third check allowing change_type 0 to 5.
            if (tableName.Contains("History"))
            {
                sb.AppendLine($"ALTER TABLE \"{tableName}\" ADD CONSTRAINT \"CK_{tableName}_ChangeType\" CHECK (change_type IN  (0, 1, 2, 3, 4, 5));");
            }
        }

        // Add constraint to TimeSeriesDataContainer
        sb.AppendLine("ALTER TABLE \"TimeSeriesDataContainer\" ADD CONSTRAINT \"CK_TimeSeriesDataContainer_Name\" CHECK (TRIM(BOTH FROM name) <> '');");
        
        return sb.ToString();
    }
}
