/*
 * History row for scalar samples: the double sample columns plus a ChangeType byte and the owning
 * instance.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesDataSampleHistoryDouble : TimeSeriesDataSamplesDoubleBase
{
    public byte ChangeType { get; set; }

    #region Navigation properties
    public virtual PostgreSqlTimeSeriesInstance Instance { get; set; } = null!;
    #endregion Navigation properties
}
