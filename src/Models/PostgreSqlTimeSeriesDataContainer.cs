/*
 * Names a data container and lists the series instances that point to it. Unlike the other
 * entities' keys, its Id is nullable.
 */
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesDataContainer : ITimeSeriesDataContainerInfo
{
    #region Navigation properties
    public virtual ICollection<PostgreSqlTimeSeriesInstance> TimeSeriesInstances { get; } = new List<PostgreSqlTimeSeriesInstance>();
    #endregion Navigation properties

    public int? Id { get; set; }

    public string Name { get; set; } = null!;
}
