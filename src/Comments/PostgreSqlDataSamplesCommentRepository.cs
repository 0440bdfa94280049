/*
 * Stores comments on data sample times of a time series in PostgreSQL, as comment rows plus link
 * rows that tie each comment to an instance id and a sample time. Each method creates its own
 * short-lived context from the stored options. All methods except UpdateAsync first resolve the
 * time series instance through the instance repository under the fixed sample type name, and the
 * links are keyed by that instance's id. FindAsync reaches comments only through their links,
 * groups them by time and shares one object per comment across groups. Create and update log any
 * failure and rethrow it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using System.Collections.ObjectModel;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Comments;

/// <summary>
/// Represents a repository for managing data samples comments in PostgreSQL.
/// </summary>
public class PostgreSqlDataSamplesCommentRepository : IDataSamplesCommentRepository
{
    /// <summary>
    /// Sample type name passed to every instance lookup, so every comment here attaches to an
    /// instance of this type.
    /// </summary>
    private const string TimeSeriesDataSampleDouble = "TimeSeriesDataSampleDouble";

    /// <summary>
    /// A new context is built from these options inside each method; no context outlives a call.
    /// </summary>
    private readonly DbContextOptions<PostgreSqlTimeSeriesContext> dbContextOptions;
    private readonly ITimeSeriesInstanceRepository instanceRepository;
    private readonly ILogger<PostgreSqlDataSamplesCommentRepository> logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="PostgreSqlDataSamplesCommentRepository"/> class.
    /// </summary>
    /// <param name="dbContextOptions">The options for the database context.</param>
    /// <param name="logger">The logger instance.</param>
    /// <param name="instanceRepository">The time series instance repository.</param>
    public PostgreSqlDataSamplesCommentRepository(
        DbContextOptions<PostgreSqlTimeSeriesContext> dbContextOptions,
        ILogger<PostgreSqlDataSamplesCommentRepository> logger,
        ITimeSeriesInstanceRepository instanceRepository)
    {
        this.dbContextOptions = dbContextOptions;
        this.logger = logger;
        this.instanceRepository = instanceRepository;
    }

    /// <inheritdoc/>
    public async Task<int> CreateAsync(
        TimeSeriesDataContainer dataContainer,
        ITimeSeries timeSeries,
        IDataSamplesCommentCreationPersistence commentCreationPersistence,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(commentCreationPersistence, nameof(commentCreationPersistence));

        // Rejects a comment with no times before any database work, since FindAsync only finds
        // comments through their link rows and a comment with no links would never be returned.
        if (commentCreationPersistence.Times.Count == 0)
        {
            throw new NoDataSampleToLinkForCommentException("Cannot create a comment with no data samples");
        }

        try
        {
            await using PostgreSqlTimeSeriesContext context = new(dbContextOptions);
            // The instance is resolved before the comment is added, so a failed lookup leaves
            // nothing written.
            TimeSeriesInstance timeSeriesInstance = await instanceRepository.GetAsync(dataContainer, timeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);
            EntityEntry<PostgreSqlDataSampleComment> insertedComment = await context.DataSampleComments.AddAsync(new PostgreSqlDataSampleComment
            {
                Message = commentCreationPersistence.Message,
                Type = commentCreationPersistence.Type,
                CreatedBy = commentCreationPersistence.CreatedBy,
                UpdatedBy = commentCreationPersistence.UpdatedBy,
                CreatedDateTime = commentCreationPersistence.CreatedDateTime,
                UpdatedDateTime = commentCreationPersistence.UpdatedDateTime
            }, cancellationToken);
            // The links below take their CommentId from insertedComment.Entity.Id, so this first
            // save must run before they are built.
            await context.SaveChangesAsync(cancellationToken);

            // One link row per time: for times t1 and t2, instance 7 and comment 42, this yields
            // the rows (t1, 7, 42) and (t2, 7, 42).
            IEnumerable<PostgreSqlTimeSeriesInstanceDataSampleComment> timeSeriesInstanceDataSampleComments = commentCreationPersistence.Times.Select(t => new PostgreSqlTimeSeriesInstanceDataSampleComment
            {
                Time = t,
                InstanceId = timeSeriesInstance.Id,
                CommentId = insertedComment.Entity.Id
            });
            await context.TimeSeriesInstanceDataSampleComments.AddRangeAsync(timeSeriesInstanceDataSampleComments, cancellationToken);
            await context.SaveChangesAsync(cancellationToken);

            return insertedComment.Entity.Id;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Comment can not be created");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task DeleteAsync(
        TimeSeriesDataContainer dataContainer,
        ITimeSeries timeSeries,
        DataSamplesCommentDeletion dataSampleCommentDeletionCriteria,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(dataSampleCommentDeletionCriteria, nameof(dataSampleCommentDeletionCriteria));

        await using PostgreSqlTimeSeriesContext context = new(dbContextOptions);
        TimeSeriesInstance timeSeriesInstance = await instanceRepository.GetAsync(dataContainer, timeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);
        // The link entities are built from key values rather than loaded, and RemoveRange marks
        // them for deletion. Only these links are removed and the comment row stays. An empty
        // Times list deletes nothing. A time with no stored link makes the save fail rather than
        // be skipped.
        IEnumerable<PostgreSqlTimeSeriesInstanceDataSampleComment> tsiComments = dataSampleCommentDeletionCriteria.Times.Select(t => new PostgreSqlTimeSeriesInstanceDataSampleComment
        {
            Time = t,
            InstanceId = timeSeriesInstance.Id,
            CommentId = dataSampleCommentDeletionCriteria.Id
        });
        context.TimeSeriesInstanceDataSampleComments.RemoveRange(tsiComments);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyCollection<IDataSamplesCommentTimePersistence>> FindAsync(
        TimeSeriesDataContainer dataContainer,
        ITimeSeries timeSeries,
        DataSamplesCommentCriteria criteria,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(criteria, nameof(criteria));

        await using PostgreSqlTimeSeriesContext context = new(dbContextOptions);
        TimeSeriesInstance timeSeriesInstance = await instanceRepository.GetAsync(dataContainer, timeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);
        // An Id in the criteria selects by comment alone and ignores the interval; without an Id,
        // a sample matches when its time lies inside the interval, bounds included, where a null
        // bound leaves that side open, so every sample of the instance matches when both are null.
        List<PostgreSqlTimeSeriesInstanceDataSampleComment> tsiComments = await context.TimeSeriesInstanceDataSampleComments.Include(c => c.Comment)
            .Where(c => c.InstanceId == timeSeriesInstance.Id &&
                        ((criteria.Id != null && criteria.Id == c.CommentId) ||
                         (criteria.Id == null && (criteria.IntervalTime.Start == null || criteria.IntervalTime.Start <= c.Time) && (criteria.IntervalTime.End == null || criteria.IntervalTime.End >= c.Time)) ||
                         (criteria.Id == null && criteria.IntervalTime.Start == null && criteria.IntervalTime.End == null)))
            .ToListAsync(cancellationToken);
        // Holds one comment object per id, so a comment linked at several times is the same object
        // in each group.
        Dictionary<int, IDataSamplesCommentPersistence> comments = [];
        // Times are marked UTC before grouping because the constructor below rejects any other
        // kind. The grouping is lazy: it runs, and fills the dictionary, only when ToArray is
        // called on the return line.
        IEnumerable<DataSamplesCommentTimePersistence> commentTimePersistence = tsiComments
            .GroupBy(c => DateTime.SpecifyKind(c.Time, DateTimeKind.Utc))
            .Select(d => new DataSamplesCommentTimePersistence(d.Key, new ReadOnlyCollection<IDataSamplesCommentPersistence>(d.Select(c =>
            {
                // TryAdd keeps the first object seen for an id, and later rows with that id get
                // that same object back. For example, comment 5 linked at t1 and t2 appears as one
                // object in both groups.
                comments.TryAdd(c.CommentId, c.Comment);
                return comments[c.CommentId];
            }).ToArray())));

        // The query has no OrderBy, so the order of the time groups is not fixed.
        return new ReadOnlyCollection<IDataSamplesCommentTimePersistence>(commentTimePersistence.ToArray());
    }

    /// <inheritdoc/>
    public async Task UpdateAsync(IDataSamplesCommentPersistence dataSamplesCommentUpdates, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataSamplesCommentUpdates, nameof(dataSamplesCommentUpdates));

        try
        {
            await using PostgreSqlTimeSeriesContext context = new(dbContextOptions);
            // Looks the comment up by its key. A null result throws not-found, which the catch
            // below logs and rethrows like any other failure.
            PostgreSqlDataSampleComment? dbUpdate = await context.DataSampleComments.FindAsync([ dataSamplesCommentUpdates.Id ], cancellationToken);

            if (dbUpdate == null)
            {
                throw new DataSamplesCommentNotFoundException($"Comment with id {dataSamplesCommentUpdates.Id} not found in the repository.");
            }

            // Only the message, type and updated-by fields are copied; CreatedBy and
            // CreatedDateTime keep their stored values.
            dbUpdate.Message = dataSamplesCommentUpdates.Message;
            dbUpdate.Type = dataSamplesCommentUpdates.Type;
            dbUpdate.UpdatedBy = dataSamplesCommentUpdates.UpdatedBy;
            dbUpdate.UpdatedDateTime = dataSamplesCommentUpdates.UpdatedDateTime;

            await context.SaveChangesAsync(cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Comment can not be updated");
            throw;
        }
    }

    /// <summary>
    /// Read-only pair returned by FindAsync: one UTC sample time and the comments linked at it.
    /// </summary>
    private class DataSamplesCommentTimePersistence : IDataSamplesCommentTimePersistence
    {
        public DataSamplesCommentTimePersistence(DateTime time, ReadOnlyCollection<IDataSamplesCommentPersistence> comments)
        {
            ValidationHelper.IsNotNull(time, nameof(time));
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            // A stored link time with a millisecond part makes this throw, which fails the whole
            // FindAsync call.
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            Time = time;
            Comments = comments;
        }

        public ReadOnlyCollection<IDataSamplesCommentPersistence> Comments { get; }

        public DateTime Time { get; }
    }
}
