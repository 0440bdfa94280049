/*
 * One scalar sample of a forecast, linked to its parent through ForecastId and Forecast. Its
 * columns repeat those of the double sample base without inheriting from it.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesForecastDataSampleDouble
{
    #region Navigation properties
    public virtual PostgreSqlTimeSeriesForecastDouble Forecast { get; set; } = null!;
    #endregion Navigation properties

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
