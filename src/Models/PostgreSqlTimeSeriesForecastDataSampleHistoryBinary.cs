/*
 * History row for binary forecast samples: the history binary base plus the forecast time.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesForecastDataSampleHistoryBinary : TimeSeriesDataSampleHistoryBinaryBase
{
    public DateTime ForecastTime { get; set; }
}
