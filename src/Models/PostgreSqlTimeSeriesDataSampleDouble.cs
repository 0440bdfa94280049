/*
 * Scalar sample row of an observed series: the double base columns plus the owning instance.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesDataSampleDouble : TimeSeriesDataSamplesDoubleBase
{
    #region Navigation properties
    public virtual PostgreSqlTimeSeriesInstance Instance { get; set; } = null!;
    #endregion Navigation properties
}
