// Stand-in for the core time-series package (RallavikSystems.Em2s), which can't be had: only the
// members that this library calls, written from its callers. See README.md.
namespace RallavikSystems.Em2s.TimeSeries;

public interface ITimeSeries
{
    Guid Id { get; }
}

public interface ITimeSeries<T> : ITimeSeries
{
}

public sealed class TimeSeriesRepositoryOptions
{
    public string ConnectionString { get; set; } = string.Empty;
    public int BlockSizeDataSamplesSaving { get; set; } = 1000;
    public int BlockSizeDataSamplesDeletion { get; set; } = 1000;
}

public sealed class TimeSeriesDataContainer(int id, string name)
{
    public int Id { get; } = id;
    public string Name { get; } = name;
}

public interface ITimeSeriesDataContainerInfo
{
    int? Id { get; }
    string Name { get; }
}

public sealed class TimeSeriesDataContainerCriteria
{
    /// <summary>
    /// The container's name, or null for every container.
    /// </summary>
    public string? Name { get; init; }
}

public interface ITimeSeriesDataContainerRepository
{
    Task<IReadOnlyList<ITimeSeriesDataContainerInfo>> FindAsync(TimeSeriesDataContainerCriteria criteria, CancellationToken cancellationToken = default);

    Task<int> SaveAsync(ITimeSeriesDataContainerInfo dataContainer, CancellationToken cancellationToken = default);
}

public interface ITimeSeriesPersistableProperties
{
    DateTime? LastComputeTime { get; }
    DateTime? LockTime { get; }
}

public interface ITimeSeriesProperties : ITimeSeriesPersistableProperties
{
    DateTime? FirstDataSampleTime { get; }
    DateTime? LastDataSampleTime { get; }
}

/// <summary>
/// A time interval; a null bound leaves that side open, and both bounds are included.
/// </summary>
public sealed class IntervalTime(DateTime? start, DateTime? end)
{
    public DateTime? Start { get; } = start;
    public DateTime? End { get; } = end;

    public bool Contains(DateTime time) => (Start is null || time >= Start) && (End is null || time <= End);
}

public sealed class DataSampleStatusFilter
{
    public IList<DataSampleStatus> Includes { get; } = new List<DataSampleStatus>();
    public IList<DataSampleStatus> Excludes { get; } = new List<DataSampleStatus>();
}

public abstract class TimeSeriesQueryBase
{
    public bool IncludeTags { get; init; }
    public bool IncludeRecordByStatus { get; init; }
    public bool? IsIgnored { get; init; }
    public bool? IsValid { get; init; }
    public bool? IsMissing { get; init; }
    public DataSampleStatusFilter Status { get; } = new();

    /// <summary>
    /// When set, the samples are read as they stood at this time.
    /// </summary>
    public DateTime? SnapshotTime { get; init; }
}

/// <summary>
/// At most <see cref="DataSampleCount"/> samples from <see cref="Time"/> on, or up to it.
/// </summary>
public sealed class InstantTimeSeriesQuery(DateTime time, bool afterTime, int dataSampleCount) : TimeSeriesQueryBase
{
    public DateTime Time { get; } = time;
    public bool AfterTime { get; } = afterTime;
    public int DataSampleCount { get; } = dataSampleCount;
}

public sealed class IntervalTimeSeriesQuery(DateTime startTime, DateTime endTime) : TimeSeriesQueryBase
{
    public DateTime StartTime { get; } = startTime;
    public DateTime EndTime { get; } = endTime;
}

public sealed record SavedDataSample<T>(DataSample<T> Requested, DataSample<T> Saved);

public sealed record SavedTimeSeriesDataSamples<T>(ITimeSeries<T> TimeSeries, IReadOnlyList<SavedDataSample<T>> DataSamples);

public sealed record SavedDataSamplesResult<T>(IReadOnlyList<SavedTimeSeriesDataSamples<T>> TimeSeries);

public sealed record DataSamplesDeletionCriteria(IntervalTime IntervalTime);

public sealed record TimeSeriesDataSamplesDeletion(ITimeSeries TimeSeries, DataSamplesDeletionCriteria Criteria);

public sealed record TimeSeriesDataSamplesDeletionCriteria(IReadOnlyList<TimeSeriesDataSamplesDeletion> TimeSeries);

public sealed class TimeSeriesDataSamplesDeletionOptions
{
}

public sealed record DeletedTimeSeriesDataSamplesResult(ITimeSeries TimeSeries, int Count);

public sealed record DeletedDataSamplesResult(IReadOnlyList<DeletedTimeSeriesDataSamplesResult> TimeSeries);

public sealed record DataSamplesStatusRecordsDeletionCriteria(IntervalTime IntervalTime, DataSampleStatus Status);

public sealed record TimeSeriesDataSamplesStatusRecordsDeletion(ITimeSeries TimeSeries, DataSamplesStatusRecordsDeletionCriteria Criteria);

/// <summary>
/// The status records to remove per series; samples that change take <see cref="NewUpdatedTime"/>.
/// </summary>
public sealed record TimeSeriesDataSamplesStatusRecordsDeletionCriteria(IReadOnlyList<TimeSeriesDataSamplesStatusRecordsDeletion> TimeSeries, DateTime NewUpdatedTime);

/// <summary>
/// Told how many series are done out of how many.
/// </summary>
public sealed class DeletionProgress(Action<int, int> report)
{
    public void Report(int done, int total) => report(done, total);
}

public sealed record TimeSeriesDataSamplesStatusRecordsDeletionOptions(DeletionProgress Progress);

public interface ITimeSeriesRepository<T> : IDisposable
{
    Task<SavedDataSamplesResult<T>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<TimeSeriesDataSamples<T>> timeSeriesDataSamples, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TimeSeriesDataSamples<T>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<T>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TimeSeriesDataSamples<T>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<T>> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default);

    Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer, TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions deletionOptions, CancellationToken cancellationToken = default);

    Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer, TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions deletionOptions, CancellationToken cancellationToken = default);

    Task SavePropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<T> timeSeries, ITimeSeriesPersistableProperties properties, CancellationToken cancellationToken = default);

    Task<ITimeSeriesProperties> GetPropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<T> timeSeries, CancellationToken cancellationToken = default);
}

/// <summary>
/// Reads samples as they stood at a query's snapshot time.
/// </summary>
public interface IHistoryTimeSeriesRepository<T>
{
    Task<IReadOnlyList<TimeSeriesDataSamples<T>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<T>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TimeSeriesDataSamples<T>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<T>> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default);
}
