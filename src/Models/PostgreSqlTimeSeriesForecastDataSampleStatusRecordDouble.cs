/*
 * Status record for a scalar forecast sample, keyed by ForecastId and time. The double sample
 * columns are written out here, and there is no navigation property.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesForecastDataSampleStatusRecordDouble
{
    public int ForecastId { get; set; }

    public DateTime Time { get; set; }
    public DateTime UpdatedTime { get; set; }
    public byte Status { get; set; }
    public double? Value { get; set; }
    public byte Quality { get; set; }
    public bool? IsIgnored { get; set; }
    public bool IsValid { get; set; }
    public string? Tags { get; set; }
}
