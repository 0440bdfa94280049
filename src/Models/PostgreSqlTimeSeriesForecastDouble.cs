/*
 * Groups scalar forecast samples under one forecast of an instance at a given Time. The samples
 * are reached through the collection.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesForecastDouble
{
    #region Navigation properties
    public virtual ICollection<PostgreSqlTimeSeriesForecastDataSampleDouble> TimeSeriesForecastDataSampleDoubles { get; } = [];
    #endregion

    public int Id { get; set; }
    public int InstanceId { get; set; }
    public DateTime Time { get; set; }
}
