/*
 * Holds per-row switches for observed and forecast data, each split into scalar and binary, under
 * an integer Id.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlDataSampleHistorizationOption
{
    public int Id { get; set; }

    public bool EnableForObservedScalarData { get; set; }
    public bool EnableForForecastScalarData { get; set; }

    public bool EnableForObservedBinaryData { get; set; }
    public bool EnableForForecastBinaryData { get; set; }
}
