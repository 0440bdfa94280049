/*
 * Central entity for one series instance. It belongs to a data container through DataContainerId
 * and DataContainer, and the observed, history and forecast-history sample rows and the comment
 * links point back to it. Sample rows store the integer Id in their InstanceId, while TimeSeriesId
 * is a separate Guid.
 */
using System;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesInstance
{
    #region Navigation properties
    public virtual PostgreSqlTimeSeriesDataContainer DataContainer { get; set; } = null!;

    /// <summary>
    /// Forecast sample rows are not listed here. They hang off forecast entities that hold an
    /// InstanceId with no navigation back to this class.
    /// </summary>
    public virtual ICollection<PostgreSqlTimeSeriesDataSampleBinary> TimeSeriesDataSampleBinaries { get; } = new List<PostgreSqlTimeSeriesDataSampleBinary>();
    public virtual ICollection<PostgreSqlTimeSeriesDataSampleDouble> TimeSeriesDataSampleDoubles { get; } = new List<PostgreSqlTimeSeriesDataSampleDouble>();
    public virtual ICollection<PostgreSqlTimeSeriesDataSampleHistoryBinary> TimeSeriesDataSampleHistoryBinaries { get; } = new List<PostgreSqlTimeSeriesDataSampleHistoryBinary>();
    public virtual ICollection<PostgreSqlTimeSeriesDataSampleHistoryDouble> TimeSeriesDataSampleHistoryDoubles { get; } = new List<PostgreSqlTimeSeriesDataSampleHistoryDouble>();

    public virtual ICollection<PostgreSqlTimeSeriesForecastDataSampleHistoryBinary> TimeSeriesForecastDataSampleHistoryBinaries { get; } = new List<PostgreSqlTimeSeriesForecastDataSampleHistoryBinary>();
    public virtual ICollection<PostgreSqlTimeSeriesForecastDataSampleHistoryDouble> TimeSeriesForecastDataSampleHistoryDoubles { get; } = new List<PostgreSqlTimeSeriesForecastDataSampleHistoryDouble>();

    public virtual ICollection<PostgreSqlTimeSeriesInstanceDataSampleComment> TimeSeriesInstanceDataSampleComments { get; } = new List<PostgreSqlTimeSeriesInstanceDataSampleComment>();

    #endregion Navigation properties

    public int Id { get; set; }
    public int DataContainerId { get; set; }

    public Guid TimeSeriesId { get; set; }
    /// <summary>
    /// Both times are nullable, so an instance may have neither of them set.
    /// </summary>
    public DateTime? LastComputeTime { get; set; }
    public DateTime? LockTime { get; set; }
}
