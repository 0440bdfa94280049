/*
 * Binary sample row of an observed series: the binary base columns plus the owning instance.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesDataSampleBinary : TimeSeriesDataSampleBinaryBase
{
    #region Navigation properties
    public virtual PostgreSqlTimeSeriesInstance Instance { get; set; } = null!;
    #endregion Navigation properties
}
