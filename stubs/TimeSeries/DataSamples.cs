// Stand-in for the core time-series package (RallavikSystems.Em2s), which can't be had: only the
// members that this library calls, written from its callers. See README.md.
namespace RallavikSystems.Em2s.TimeSeries;

/// <summary>
/// Status of a sample; a higher priority wins over a lower one.
/// </summary>
public sealed class DataSampleStatus
{
    public static readonly DataSampleStatus Provisional = new(50);
    public static readonly DataSampleStatus Measured = new(100);
    public static readonly DataSampleStatus Corrected = new(150);
    public static readonly DataSampleStatus Validated = new(200);

    private DataSampleStatus(byte priority) => Priority = priority;

    public byte Priority { get; }

    public static DataSampleStatus FromPriority(byte priority) => priority switch
    {
        50 => Provisional,
        100 => Measured,
        150 => Corrected,
        200 => Validated,
        _ => throw new ArgumentOutOfRangeException(nameof(priority), priority, "Unknown data sample status."),
    };
}

public enum DataSampleQuality
{
    Good = 0,
    Uncertain = 1,
    Bad = 2,
    Unknown = 3,
}

public sealed record DataSampleTag(string Name, string? Value);

/// <summary>
/// Tags of a sample; serialized as a JSON array of objects with Name and Value.
/// </summary>
public sealed class DataSampleTags : List<DataSampleTag>
{
    public void Add(string name) => Add(new DataSampleTag(name, null));

    public void Add(string name, string value) => Add(new DataSampleTag(name, value));
}

public interface IDataSampleBuilder
{
    DataSampleTags Tags { get; }
}

/// <summary>
/// One time-stamped value with its status, quality, flags, tags and the records kept per status.
/// </summary>
public class DataSample<T>
{
    protected DataSample(DateTime time, T value, bool isMissing)
    {
        Time = time;
        Value = value;
        IsMissing = isMissing;
        UpdatedTime = DateTime.UtcNow;
    }

    public DateTime Time { get; }
    public T Value { get; }
    public bool IsMissing { get; }
    public DateTime UpdatedTime { get; protected set; }
    public DataSampleStatus Status { get; protected set; } = DataSampleStatus.Measured;
    public DataSampleQuality Quality { get; protected set; }
    public bool IsIgnored { get; protected set; }
    public bool IsValid { get; protected set; } = true;
    public DataSampleTags Tags { get; } = new();
    public DataSampleRecordsByStatus<T> RecordByStatus { get; } = new();

    public static DataSampleBuilder<T> CreateMissing(DateTime time, DateTime? updatedTime = null)
    {
        var builder = new DataSampleBuilder<T>(time, default!, isMissing: true);
        return updatedTime.HasValue ? builder.WithUpdatedTime(updatedTime.Value) : builder;
    }
}

public static class DataSample
{
    public static DataSampleBuilder<T> Create<T>(DateTime time, T value) => new(time, value);
}

/// <summary>
/// A sample under construction; it is itself the sample it builds.
/// </summary>
public class DataSampleBuilder<T> : DataSample<T>, IDataSampleBuilder
{
    public DataSampleBuilder(DateTime time, T value)
        : this(time, value, isMissing: false)
    {
    }

    internal DataSampleBuilder(DateTime time, T value, bool isMissing)
        : base(time, value, isMissing)
    {
    }

    public DataSampleBuilder<T> WithUpdatedTime(DateTime updatedTime)
    {
        UpdatedTime = updatedTime;
        return this;
    }

    public DataSampleBuilder<T> WithStatus(DataSampleStatus status)
    {
        Status = status;
        return this;
    }

    public DataSampleBuilder<T> WithQuality(DataSampleQuality quality)
    {
        Quality = quality;
        return this;
    }

    public DataSampleBuilder<T> WithIgnoredState(bool isIgnored)
    {
        IsIgnored = isIgnored;
        return this;
    }

    public DataSampleBuilder<T> WithValidity(bool isValid)
    {
        IsValid = isValid;
        return this;
    }
}

/// <summary>
/// The value a sample had under one status.
/// </summary>
public sealed class DataSampleRecordBuilder<T> : IDataSampleBuilder
{
    internal DataSampleRecordBuilder(T value, bool isMissing)
    {
        Value = value;
        IsMissing = isMissing;
    }

    public T Value { get; }
    public bool IsMissing { get; }
    public DateTime UpdatedTime { get; private set; }
    public DataSampleQuality Quality { get; private set; }
    public bool IsIgnored { get; private set; }
    public bool IsValid { get; private set; } = true;
    public DataSampleTags Tags { get; } = new();

    public DataSampleRecordBuilder<T> WithUpdatedTime(DateTime updatedTime)
    {
        UpdatedTime = updatedTime;
        return this;
    }

    public DataSampleRecordBuilder<T> WithQuality(DataSampleQuality quality)
    {
        Quality = quality;
        return this;
    }

    public DataSampleRecordBuilder<T> WithIgnoredState(bool isIgnored)
    {
        IsIgnored = isIgnored;
        return this;
    }

    public DataSampleRecordBuilder<T> WithValidity(bool isValid)
    {
        IsValid = isValid;
        return this;
    }
}

public sealed class DataSampleRecordsByStatus<T> : Dictionary<DataSampleStatus, DataSampleRecordBuilder<T>>
{
    public DataSampleRecordBuilder<T> Set(DataSampleStatus status, T value) => this[status] = new DataSampleRecordBuilder<T>(value, false);

    public DataSampleRecordBuilder<T> SetMissing(DataSampleStatus status) => this[status] = new DataSampleRecordBuilder<T>(default!, true);
}

public sealed class TimeSeriesDataSamples<T>(ITimeSeries<T> timeSeries, IEnumerable<DataSample<T>> dataSamples)
{
    public ITimeSeries<T> TimeSeries { get; } = timeSeries;
    public IReadOnlyList<DataSample<T>> DataSamples { get; } = dataSamples.ToList();
}
