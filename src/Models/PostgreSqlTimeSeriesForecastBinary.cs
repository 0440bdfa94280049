/*
 * Groups binary forecast samples under one forecast of an instance at a given Time. The samples
 * are reached through the collection.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesForecastBinary
{
    #region Navigation properties
    public virtual ICollection<PostgreSqlTimeSeriesForecastDataSampleBinary> TimeSeriesForecastDataSampleBinaries { get; } = [];
    #endregion

    public int Id { get; set; }
    public int InstanceId { get; set; }
    public DateTime Time { get; set; }
}
