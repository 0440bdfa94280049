/*
 * One binary sample of a forecast, tied to its parent by ForecastId rather than by instance. Its
 * columns repeat those of the binary sample base without inheriting from it, so a column added to
 * the base does not appear here.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesForecastDataSampleBinary
{
    #region Navigation properties
    public virtual PostgreSqlTimeSeriesForecastBinary ForecastBinary { get; set; } = null!; 
    #endregion Navigation properties

    public int ForecastId { get; set; }
    
    public DateTime Time { get; set; }
    public DateTime UpdatedTime { get; set; }
    public byte Status { get; set; }
    public byte[]? Value { get; set; }
    public byte Quality { get; set; }
    public bool? IsIgnored { get; set; }
    public bool IsValid { get; set; }
    public string? Tags { get; set; }
}
