// Stand-in for the core time-series package (RallavikSystems.Em2s), which can't be had: only the
// members that this library calls, written from its callers. See README.md.
using System.Collections.ObjectModel;

namespace RallavikSystems.Em2s.TimeSeries;

public interface IDataSamplesCommentPersistence
{
    int Id { get; }
    string Type { get; }
    string Message { get; }
    DateTime CreatedDateTime { get; }
    string CreatedBy { get; }
    DateTime UpdatedDateTime { get; }
    string UpdatedBy { get; }
}

public interface IDataSamplesCommentCreationPersistence
{
    string Type { get; }
    string Message { get; }
    DateTime CreatedDateTime { get; }
    string CreatedBy { get; }
    DateTime UpdatedDateTime { get; }
    string UpdatedBy { get; }

    /// <summary>
    /// The sample times the comment is linked to.
    /// </summary>
    IReadOnlyCollection<DateTime> Times { get; }
}

public interface IDataSamplesCommentTimePersistence
{
    DateTime Time { get; }
    ReadOnlyCollection<IDataSamplesCommentPersistence> Comments { get; }
}

/// <summary>
/// One comment by its id, else the comments within the interval (every one when both bounds are null).
/// </summary>
public sealed record DataSamplesCommentCriteria(int? Id, IntervalTime IntervalTime);

/// <summary>
/// Unlinks comment <see cref="Id"/> from the samples at <see cref="Times"/>.
/// </summary>
public sealed record DataSamplesCommentDeletion(int Id, IReadOnlyCollection<DateTime> Times);

public interface IDataSamplesCommentRepository
{
    Task<int> CreateAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IDataSamplesCommentCreationPersistence commentCreationPersistence, CancellationToken cancellationToken = default);

    Task DeleteAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DataSamplesCommentDeletion dataSampleCommentDeletionCriteria, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<IDataSamplesCommentTimePersistence>> FindAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DataSamplesCommentCriteria criteria, CancellationToken cancellationToken = default);

    Task UpdateAsync(IDataSamplesCommentPersistence dataSamplesCommentUpdates, CancellationToken cancellationToken = default);
}

public class NoDataSampleToLinkForCommentException(string message) : Exception(message);

public class DataSamplesCommentNotFoundException(string message) : Exception(message);
