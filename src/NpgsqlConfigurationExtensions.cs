using Npgsql;

using RallavikSystems.Em2s.TimeSeries;

using Lordetro.Em2s.TimeSeries.PostgreSql.Models;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

/// <summary>
/// Represents the <see cref="NpgsqlDataSourceBuilder"/> extensions.
/// </summary>
public static class NpgsqlConfigurationExtensions
{
    /// <summary>
    /// Configures composite type for <see cref="NpgsqlDataSourceBuilder"/> on time series use cases.
    /// </summary>
    /// <param name="builder">A <see cref="NpgsqlDataSourceBuilder"/>.</param>
    /// <returns>A <see cref="NpgsqlDataSourceBuilder"/>.</returns>
    public static NpgsqlDataSourceBuilder MapPostgreSqlTimeSeriesCompositeTypes(this NpgsqlDataSourceBuilder builder)
    {
        // Each .NET type is bound to a PostgreSQL composite type by its exact name, quoted and
        // case-sensitive, so these names must match the database types letter for letter. Every
        // value kind (binary, double) has a variant for observed and forecast samples, history and
        // status records. A type that is not mapped here cannot be sent or read as a composite
        // parameter. The mappings apply only to data sources built from this builder afterwards.
        // These types are the tables' row types, which Npgsql loads only when asked to.
        builder.ConfigureTypeLoading(typeLoading => typeLoading.EnableTableCompositesLoading());
        _ = builder.MapComposite<PostgreSqlTimeSeriesDataSampleBinary>("TimeSeriesDataSampleBinary")
                   .MapComposite<PostgreSqlTimeSeriesDataSampleHistoryBinary>("TimeSeriesDataSampleHistoryBinary")
                   .MapComposite<PostgreSqlTimeSeriesDataSampleStatusRecordBinary>("TimeSeriesDataSampleStatusRecordBinary")
                   .MapComposite<PostgreSqlTimeSeriesForecastDataSampleBinary>("TimeSeriesForecastDataSampleBinary")
                   .MapComposite<PostgreSqlTimeSeriesForecastDataSampleHistoryBinary>("TimeSeriesForecastDataSampleHistoryBinary")
                   .MapComposite<PostgreSqlTimeSeriesForecastDataSampleStatusRecordBinary>("TimeSeriesForecastDataSampleStatusRecordBinary")
                   .MapComposite<PostgreSqlTimeSeriesDataSampleDouble>("TimeSeriesDataSampleDouble")
                   .MapComposite<PostgreSqlTimeSeriesDataSampleHistoryDouble>("TimeSeriesDataSampleHistoryDouble")
                   .MapComposite<PostgreSqlTimeSeriesDataSampleStatusRecordDouble>("TimeSeriesDataSampleStatusRecordDouble")
                   .MapComposite<PostgreSqlTimeSeriesForecastDataSampleDouble>("TimeSeriesForecastDataSampleDouble")
                   .MapComposite<PostgreSqlTimeSeriesForecastDataSampleHistoryDouble>("TimeSeriesForecastDataSampleHistoryDouble")
                   .MapComposite<PostgreSqlTimeSeriesForecastDataSampleStatusRecordDouble>("TimeSeriesForecastDataSampleStatusRecordDouble");

        return builder;
    }
}
