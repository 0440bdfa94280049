/*
 * History row for scalar forecast samples. It adds a change type byte and the owning instance to
 * the double sample columns.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesForecastDataSampleHistoryDouble : TimeSeriesDataSamplesDoubleBase
{
    /// <summary>
    /// Forecast time sample
    /// </summary>
    public DateTime ForecastTime { get; set; }
    public byte ChangeType { get; set; }


    #region Navigation properties
    public virtual PostgreSqlTimeSeriesInstance Instance { get; set; } = null!;
    #endregion Navigation properties
}
