// Stand-in for the core time-series package (RallavikSystems.Em2s), which can't be had: only the
// members that this library calls, written from its callers. See README.md.
namespace RallavikSystems.Em2s.TimeSeries.Instances;

/// <summary>
/// The stored row of one time series in one data container, with its properties.
/// </summary>
public sealed class TimeSeriesInstance(int id) : ITimeSeriesProperties
{
    public int Id { get; } = id;
    public DateTime? FirstDataSampleTime { get; set; }
    public DateTime? LastDataSampleTime { get; set; }
    public DateTime? LastComputeTime { get; set; }
    public DateTime? LockTime { get; set; }
}

/// <summary>
/// The instances of one data container.
/// </summary>
public interface IDataContainerTimeSeriesInstances
{
    Task<TimeSeriesInstance?> GetAsync(Guid timeSeriesId, CancellationToken cancellationToken);
}

public interface ITimeSeriesInstanceRepository
{
    /// <summary>
    /// The instance of a time series in a container, with the first and last sample times of
    /// <paramref name="tableToJoin"/>.
    /// </summary>
    Task<TimeSeriesInstance> GetAsync(TimeSeriesDataContainer dataContainer, Guid timeSeriesId, string tableToJoin, CancellationToken cancellationToken);

    Task RefreshAsync(TimeSeriesDataContainer dataContainer, IEnumerable<TimeSeriesInstance> instances, string tableToJoin, CancellationToken cancellationToken);

    Task RefreshCacheAsync(TimeSeriesDataContainer dataContainer, Guid timeSeriesId, DateTime? firstDataSampleTime, DateTime? lastDataSampleTime, string tableToJoin, CancellationToken cancellationToken);
}
