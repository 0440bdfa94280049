/*
 * Stores and reads double-valued time series samples in PostgreSQL, resolving each series to a
 * database instance through the instance repository before any SQL runs. Saving removes duplicate
 * times from each series' samples, then uses one transaction per series. When the
 * DisableTimeSeriesDataSampleChangesetOnSave feature is on, it bulk-copies the samples into a
 * temporary table and upserts from there; otherwise it calls a database function per sample that
 * returns the stored row with its status records. After a save, the instance's cached first and
 * last sample times are refreshed when the new samples reach past them; after deletions, instances
 * whose boundary times fell inside a deleted interval are refreshed. Reads with a snapshot time go
 * to the history repository; other reads build one SQL text per call and run it per series over a
 * shared connection.
 */
using System.Data;
using System.Data.Common;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NpgsqlTypes;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using Npgsql;
using Microsoft.FeatureManagement;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;
/// <summary>
/// Each public operation opens its own connections from the data source, so the class keeps no
/// per-call state between operations.
/// </summary>
public class DoublePostgreSqlTimeSeriesRepository : ITimeSeriesRepository<double>, IDisposable
{
    /// <summary>
    /// Column where Dapper's multi-mapping in the function save path splits each row: columns from
    /// this one onward map to the status record DTO, earlier ones to the sample DTO.
    /// </summary>
    private const string StatusRecordUpdatedTime = "Status_Record_Updated_Time";
    /// <summary>
    /// Passed alongside the series id to every instance repository lookup and refresh in this
    /// class.
    /// </summary>
    private const string TimeSeriesDataSampleDouble = "TimeSeriesDataSampleDouble";
    /// <summary>
    /// Schema-qualified names and aliases handed to PostgreSqlQueryBuilder for the read and delete
    /// SQL; the double quotes keep PostgreSQL from folding the mixed-case table names to lower
    /// case.
    /// </summary>
    private const string TableName = "em2s.\"TimeSeriesDataSampleDouble\"";
    private const string TableAlias = "tsdsd";
    private const string JoinTableName = "em2s.\"TimeSeriesDataSampleStatusRecordDouble\"";
    private const string JoinTableAlias = "tsdsrd";
    private readonly ILogger<DoublePostgreSqlTimeSeriesRepository> logger;
    /// <summary>
    /// Serves every read whose query carries a snapshot time.
    /// </summary>
    private readonly IHistoryTimeSeriesRepository<double> historyTimeSeriesPostgreSqlRepository;
    private readonly IOptions<TimeSeriesRepositoryOptions> repositoryOptions;
    private readonly ITimeSeriesInstanceRepository instanceRepository;
    private readonly IFeatureManager featureManager;
    private readonly NpgsqlDataSource dataSource;
    private readonly IValueReader<double> valueReader;

    /// <summary>
    /// Only the options argument is null-checked here; the data source is fetched from the provider
    /// once and reused by every operation.
    /// </summary>
    public DoublePostgreSqlTimeSeriesRepository(
        IOptions<TimeSeriesRepositoryOptions> repositoryOptions,
        ILogger<DoublePostgreSqlTimeSeriesRepository> logger,
        IFeatureManager featureManager,
        Em2sNpgsqlDataSourceProvider provider,
        ITimeSeriesInstanceRepository instanceRepository,
        IHistoryTimeSeriesRepository<double> historyTimeSeriesPostgreSqlRepository,
        IValueReader<double> valueReader)
    {
        ValidationHelper.IsNotNull(repositoryOptions, "repositoryOptions");
        this.repositoryOptions = repositoryOptions;
        this.logger = logger;
        this.featureManager = featureManager;
        dataSource = provider.GetDataSource();
        this.historyTimeSeriesPostgreSqlRepository = historyTimeSeriesPostgreSqlRepository;
        this.valueReader = valueReader;
        this.instanceRepository = instanceRepository;
    }

    /// <summary>
    /// Series are processed one after another, each with its own connection and transaction, so a
    /// failure in a later series leaves earlier series committed and the exception propagates
    /// without a result. The returned list keeps input order with one entry per input series,
    /// including empty ones.
    /// </summary>
    public async Task<SavedDataSamplesResult<double>> SaveDataSamplesAsync(
        TimeSeriesDataContainer dataContainer,
        IReadOnlyList<TimeSeriesDataSamples<double>> timeSeriesDataSamples,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeriesDataSamples, nameof(timeSeriesDataSamples));

        var savedTimeSeriesDataSamples = new List<SavedTimeSeriesDataSamples<double>>(timeSeriesDataSamples.Count);
        // Read once per call, so every series in this call takes the same save path.
        var disableTimeSeriesDataSampleChangesetOnSave = await featureManager.IsEnabledAsync("DisableTimeSeriesDataSampleChangesetOnSave");
        // Shared by both save paths when serializing tags; null-valued properties are left out of
        // the JSON.
        var options = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        foreach (var dataSamples in timeSeriesDataSamples)
        {
            // Looked up even for a series with no samples; its id is what the SQL stores, and its
            // first and last times decide the cache refresh below.
            var timeSeriesInstance = await instanceRepository.GetAsync(dataContainer, dataSamples.TimeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);

            if (dataSamples.DataSamples.Count > 0)
            {
                // Duplicate times collapse to one sample each; the smallest and largest sample
                // times come back through the out parameters for the refresh decision.
                var uniqueDataSamplesByUpdatedTime = UniqueDataSamplesByUpdatedTime(dataSamples, out var minimumDataSampleTime, out var maximumDataSampleTime);
                // Filled only by the function path, with the samples the database reports as
                // stored; on the copy path it stays empty.
                var finalDataSamples = new Dictionary<DateTime, DataSample<double>>(uniqueDataSamplesByUpdatedTime.Values.Count);

                // A fresh connection per series, disposed when this loop iteration ends.
                await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);
                // Both helpers commit or roll back the transaction themselves; this block only
                // disposes it afterwards.
                await using (var transaction = await connection.BeginTransactionAsync(cancellationToken))
                {
                    if (disableTimeSeriesDataSampleChangesetOnSave)
                    {
                        await SaveDataUsingCopyMethod(connection, transaction, timeSeriesInstance, uniqueDataSamplesByUpdatedTime, options, cancellationToken);
                    }
                    else
                    {
                        await SaveUsingFunctionReturningDataAsync(connection, transaction, timeSeriesInstance, uniqueDataSamplesByUpdatedTime, finalDataSamples, options, cancellationToken);
                    }
                }

                var dataSavedResults = new List<SavedDataSample<double>>(uniqueDataSamplesByUpdatedTime.Values.Count);
                // Pairs each deduplicated input sample with what was stored at its time; when no
                // stored sample exists for that time, as is always the case on the copy path, the
                // input is paired with itself.
                dataSavedResults.AddRange(uniqueDataSamplesByUpdatedTime.Values.Select(
                    dataSample => finalDataSamples.TryGetValue(dataSample.Time, out var finalDataSample)
                        ? new SavedDataSample<double>(dataSample, finalDataSample)
                        : new SavedDataSample<double>(dataSample, dataSample)));

                savedTimeSeriesDataSamples.Add(new SavedTimeSeriesDataSamples<double>(dataSamples.TimeSeries, dataSavedResults));

                if (uniqueDataSamplesByUpdatedTime.Values.Count > 0)
                {
                    // For an instance spanning 10:00 to 12:00, samples from 09:00 to 11:00 yield
                    // (09:00, null), so only the first sample time is refreshed.
                    var updatedTimes = GetUpdatedTimes(timeSeriesInstance, minimumDataSampleTime, maximumDataSampleTime);

                    // No refresh call is made when all samples lie within the instance's known
                    // span.
                    if (updatedTimes is { FirstDataSampleTime: not null } or { LastUpdatedSampleTime: not null })
                    {
                        await instanceRepository.RefreshCacheAsync(
                            dataContainer,
                            dataSamples.TimeSeries.Id,
                            updatedTimes.FirstDataSampleTime,
                            updatedTimes.LastUpdatedSampleTime,
                            TimeSeriesDataSampleDouble,
                            cancellationToken);
                    }
                }
            }
            else
            {
                // A series with no samples gets an empty result, opens no connection and triggers
                // no refresh.
                savedTimeSeriesDataSamples.Add(new SavedTimeSeriesDataSamples<double>(dataSamples.TimeSeries, Array.Empty<SavedDataSample<double>>()));
            }
        }

        return new SavedDataSamplesResult<double>(savedTimeSeriesDataSamples);
    }

    /// <summary>
    /// Keys samples by Time and keeps, for each time, the sample with the latest UpdatedTime; on
    /// equal UpdatedTime the one earlier in the input wins. For input (t1, updated 5), (t1, updated
    /// 7), (t2, updated 3) the result holds the updated-7 sample at t1 and the t2 sample, with
    /// minimum t1 and maximum t2.
    /// </summary>
    private static Dictionary<DateTime, DataSample<double>> UniqueDataSamplesByUpdatedTime(TimeSeriesDataSamples<double> dataSamples,
        out DateTime minimumDataSampleTime, out DateTime maximumDataSampleTime)
    {
        var uniqueDataSamplesByUpdatedTime = new Dictionary<DateTime, DataSample<double>>(dataSamples.DataSamples.Count);
        // Starting from opposite extremes lets the first sample set both bounds; with no samples
        // the sentinels would come back unchanged, which the caller avoids by checking the count
        // first.
        minimumDataSampleTime = DateTimeHelper.UtcMaxValueInSeconds;
        maximumDataSampleTime = DateTimeHelper.UtcMinValueInSeconds;
        foreach (var dataSample in dataSamples.DataSamples)
        {
            if (!uniqueDataSamplesByUpdatedTime.TryAdd(dataSample.Time, dataSample))
            {
                if (uniqueDataSamplesByUpdatedTime[dataSample.Time].UpdatedTime < dataSample.UpdatedTime)
                {
                    uniqueDataSamplesByUpdatedTime[dataSample.Time] = dataSample;
                }
            }
            else
            {
                // Bounds move only when a time is first added; a replacing duplicate has the same
                // Time and cannot change them.
                if (dataSample.Time < minimumDataSampleTime)
                {
                    minimumDataSampleTime = dataSample.Time;
                }
                if (dataSample.Time > maximumDataSampleTime)
                {
                    maximumDataSampleTime = dataSample.Time;
                }
            }
        }
        return uniqueDataSamplesByUpdatedTime;
    }

    /// <summary>
    /// Returns a bound only when it widens the instance's span or the instance has no value for it
    /// yet; otherwise that element is null.
    /// </summary>
    private static (DateTime? FirstDataSampleTime, DateTime? LastUpdatedSampleTime) GetUpdatedTimes(ITimeSeriesProperties timeSeriesInstance,
        DateTime minimumDataSampleTime, DateTime maximumDataSampleTime)
    {
        DateTime? firstDataSampleTime = null;
        DateTime? lastUpdatedTime = null;
        if (!timeSeriesInstance.FirstDataSampleTime.HasValue || minimumDataSampleTime < timeSeriesInstance.FirstDataSampleTime.GetValueOrDefault())
        {
            firstDataSampleTime = minimumDataSampleTime;
        }
        if (!timeSeriesInstance.LastDataSampleTime.HasValue || maximumDataSampleTime > timeSeriesInstance.LastDataSampleTime.GetValueOrDefault())
        {
            lastUpdatedTime = maximumDataSampleTime;
        }
        return (firstDataSampleTime, lastUpdatedTime);
    }

    /// <summary>
    /// Splits the samples into blocks sized by BlockSizeDataSamplesSaving, saves them one sample at
    /// a time, and commits once after all blocks, so the series is stored entirely or not at all.
    /// </summary>
    private async Task SaveUsingFunctionReturningDataAsync(NpgsqlConnection connection, DbTransaction transaction, TimeSeriesInstance timeSeriesInstance,
        Dictionary<DateTime, DataSample<double>> uniqueDataSamplesByUpdatedTime, IDictionary<DateTime, DataSample<double>> finalDataSamples, JsonSerializerOptions options,
        CancellationToken cancellationToken)
    {
        try
        {
            foreach (var dataSamplesBlock in uniqueDataSamplesByUpdatedTime.Values.Split(repositoryOptions.Value.BlockSizeDataSamplesSaving))
            {
                foreach (var savedDataSample in await SaveEachDataSampleAsync(connection, timeSeriesInstance, dataSamplesBlock, options, cancellationToken))
                {
                    // Keyed by the stored sample's time so the caller can match it back to the
                    // input sample.
                    finalDataSamples.Add(savedDataSample.Time, savedDataSample);
                }
            }

            // A failing commit also reaches the catch below.
            await transaction.CommitAsync(cancellationToken);
        }
        catch (Exception e)
        {
            // Logged at information level, then rolled back and rethrown, which stops the caller
            // before any further series.
            logger.LogInformation(e, "The data has not been saved");
            await transaction.RollbackAsync(cancellationToken);
            throw;
        }
    }

    /// <summary>
    /// Issues one add_data_sample_double call per sample and returns one result per sample, in
    /// input order.
    /// </summary>
    private async Task<List<DataSample<double>>> SaveEachDataSampleAsync(NpgsqlConnection connection, TimeSeriesInstance timeSeriesInstance,
        IEnumerable<DataSample<double>> dataSamplesBlock, JsonSerializerOptions jsonSerializerOptions, CancellationToken cancellationToken)
    {
        var savedDataSamples = new List<DataSample<double>>();
        foreach (var dataSample in dataSamplesBlock)
        {
            // The tags column stays null when a sample has no tags, rather than holding an empty
            // serialized collection.
            string? serializedTag = null;
            if (dataSample.Tags.Count > 0)
            {
                serializedTag = JsonSerializer.Serialize(dataSample.Tags, jsonSerializerOptions);
            }

            var postgreSqlDataSample = new PostgreSqlTimeSeriesDataSampleDouble
            {
                Time = dataSample.Time,
                UpdatedTime = dataSample.UpdatedTime,
                Status = dataSample.Status.Priority,
                IsIgnored = dataSample.IsIgnored,
                IsValid = dataSample.IsValid,
                Quality = (byte)dataSample.Quality,
                Tags = serializedTag
            };
            // A missing sample stores a null value whatever Value holds.
            postgreSqlDataSample.Value = dataSample.IsMissing ? null : dataSample.Value;

            var parameters = new DynamicParameters();
            parameters.Add("instanceId", timeSeriesInstance.Id);
            // The whole sample is sent as one object-typed parameter, the function's second
            // argument.
            parameters.Add("dataSamples", postgreSqlDataSample, DbType.Object);

            var sqlFunction = "SELECT * FROM add_data_sample_double(@instanceId, @dataSamples)";
            var sqlCommand = new CommandDefinition(sqlFunction, parameters, cancellationToken: cancellationToken);

            var uniqueDataSamplePersistenceDtos = new Dictionary<DateTime, DataSamplePersistenceDto<double>>();
            // Each returned row is split at Status_Record_Updated_Time into a sample DTO and a
            // status record DTO; rows sharing an Inserted_Time are folded into one sample DTO
            // holding all their status records.
            await connection.QueryAsync<DataSamplePersistenceDto<double>, StatusRecordPersistenceDto<double>, DataSamplePersistenceDto<double>>
            (
                sqlCommand,
                (dataSampleDto, statusRecordDto) =>
                {
                    // The first row for an Inserted_Time becomes the aggregate and later rows only
                    // add their status record, so two rows sharing one Inserted_Time give one DTO
                    // with two records.
                    if (!uniqueDataSamplePersistenceDtos.TryGetValue(dataSampleDto.Inserted_Time, out var dataSamplePersistenceDto))
                    {
                        dataSamplePersistenceDto = dataSampleDto;
                        dataSamplePersistenceDto.StatusRecordPersistenceDtos = new List<StatusRecordPersistenceDto<double>>();
                        uniqueDataSamplePersistenceDtos.Add(dataSamplePersistenceDto.Inserted_Time, dataSamplePersistenceDto);
                    }

                    // A row without a status record part maps to null and adds nothing.
                    if (statusRecordDto is not null)
                    {
                        dataSamplePersistenceDto.StatusRecordPersistenceDtos?.Add(statusRecordDto);
                    }

                    // The mapped list Dapper builds from these returns is discarded; only the
                    // dictionary filled above is used.
                    return dataSampleDto;
                }, StatusRecordUpdatedTime);

            // At most one distinct Inserted_Time is expected: more makes SingleOrDefault throw,
            // and none leaves a null entry in the list.
            var dataSamplePersistenceDtoResult = uniqueDataSamplePersistenceDtos.Values.SingleOrDefault();
            savedDataSamples.Add(dataSamplePersistenceDtoResult?.ConvertToDataSampleFromSave());
        }

        return savedDataSamples;
    }

    /// <summary>
    /// Creates a temporary table, streams every deduplicated sample into it with binary COPY, then
    /// runs one upsert statement and commits; no stored rows are read back on this path.
    /// </summary>
    private async Task SaveDataUsingCopyMethod(NpgsqlConnection connection, NpgsqlTransaction transaction, TimeSeriesInstance timeSeriesInstance,
        Dictionary<DateTime, DataSample<double>> uniqueDataSamplesByUpdatedTime, JsonSerializerOptions options, CancellationToken cancellationToken)
    {
        try
        {
            // The builder's table-creation SQL runs on this connection and transaction before the
            // COPY starts.
            var command = new NpgsqlCommand(PostgreSqlQueryBuilder.CreateTempTable, connection, transaction);
            await using (command.ConfigureAwait(false))
            {
                await command.ExecuteNonQueryAsync(cancellationToken);

                await using var writer = await connection.BeginBinaryImportAsync("COPY temp_timeseries FROM STDIN (FORMAT BINARY)", cancellationToken);
                foreach (var dataSample in uniqueDataSamplesByUpdatedTime.Values)
                {
                    string? serializedTag = null;
                    if (dataSample.Tags.Count > 0)
                    {
                        serializedTag = JsonSerializer.Serialize(dataSample.Tags, options);
                    }

                    // Binary COPY writes columns by position, so this order must match
                    // temp_timeseries: instance id, time, value, quality, status, tags, ignored,
                    // valid, updated time.
                    await writer.StartRowAsync(cancellationToken);
                    await writer.WriteAsync(timeSeriesInstance.Id, cancellationToken);
                    await writer.WriteAsync(dataSample.Time, NpgsqlDbType.Timestamp, cancellationToken);
                    if (!dataSample.IsMissing)
                    {
                        await writer.WriteAsync(dataSample.Value, NpgsqlDbType.Double, cancellationToken);
                    }
                    else
                    {
                        // A missing sample writes a database null in the value column.
                        await writer.WriteAsync(DBNull.Value, NpgsqlDbType.Double, cancellationToken);
                    }
                    // Quality is written as its numeric value cast to byte, the same encoding as the
                    // function path, so the two paths store the same value.
                    await writer.WriteAsync((byte)dataSample.Quality, NpgsqlDbType.Smallint, cancellationToken);
                    await writer.WriteAsync(dataSample.Status.Priority, NpgsqlDbType.Smallint, cancellationToken);
                    await writer.WriteAsync(serializedTag, NpgsqlDbType.Text, cancellationToken);
                    await writer.WriteAsync(dataSample.IsIgnored, NpgsqlDbType.Boolean, cancellationToken);
                    await writer.WriteAsync(dataSample.IsValid, NpgsqlDbType.Boolean, cancellationToken);
                    await writer.WriteAsync(dataSample.UpdatedTime, NpgsqlDbType.Timestamp, cancellationToken);
                }

                // CompleteAsync finishes the import; disposing the importer without it would
                // cancel the COPY and import nothing.
                await writer.CompleteAsync(cancellationToken);
                logger.LogDebug("The data has been copied in the temporary table");
            }

            var upsertCommand = new NpgsqlCommand(PostgreSqlQueryBuilder.UpsertDataSampleDouble, connection, transaction);
            await using (upsertCommand.ConfigureAwait(false))
            {
                // Runs only after the COPY has completed, on the same connection and transaction.
                await upsertCommand.ExecuteNonQueryAsync(cancellationToken);

                await transaction.CommitAsync(cancellationToken);
                logger.LogDebug("The data has been saved in the time series data sample table");
            }
        }
        catch (Exception ex)
        {
            // Logged at debug level, rolled back and rethrown, the same handling as the function
            // path apart from the log level.
            logger.LogDebug(ex, "The data has not been saved in the time series data sample table");
            await transaction.RollbackAsync(cancellationToken);
            throw;
        }
    }

    /// <summary>
    /// Results line up index for index with the input series.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<double>>> GetDataSamplesAsync(
        TimeSeriesDataContainer dataContainer,
        IReadOnlyList<ITimeSeries<double>> timeSeries,
        InstantTimeSeriesQuery query,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        // Snapshot queries are handed off entirely to the history repository.
        if (query.SnapshotTime.HasValue)
        {
            return await historyTimeSeriesPostgreSqlRepository.GetDataSamplesAsync(
                dataContainer, timeSeries, query, cancellationToken);
        }

        var results = new TimeSeriesDataSamples<double>[timeSeries.Count];
        // Built once from the query and reused for every series; only the instance differs between
        // calls.
        var sqlQueryGetInstantQuery = PostgreSqlQueryBuilder.GetInstantObservedQuery(
            TableName, TableAlias, JoinTableName, JoinTableAlias, query);

        // One connection serves all series in turn; it is opened even for an empty series list.
        await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);
        for (var index = 0; index < timeSeries.Count; index++)
        {
            var timeSeriesInstance = await instanceRepository.GetAsync(
                dataContainer, timeSeries[index].Id, TimeSeriesDataSampleDouble, cancellationToken);

            var dataSamples = await PostgreSqlDataSampleAccessor<double>.GetDataSamplesForInstantAsync(
                connection, query, timeSeriesInstance, sqlQueryGetInstantQuery, valueReader,
                cancellationToken);

            results[index] = new TimeSeriesDataSamples<double>(timeSeries[index], dataSamples);
        }

        return results;
    }

    /// <summary>
    /// Same flow as the instant overload, using the interval SQL and accessor method.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<double>>> GetDataSamplesAsync(
        TimeSeriesDataContainer dataContainer,
        IReadOnlyList<ITimeSeries<double>> timeSeries,
        IntervalTimeSeriesQuery query,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        if (query.SnapshotTime.HasValue)
        {
            return await historyTimeSeriesPostgreSqlRepository.GetDataSamplesAsync(
                dataContainer, timeSeries, query, cancellationToken);
        }

        var results = new TimeSeriesDataSamples<double>[timeSeries.Count];
        var sqlQueryGetIntervalQuery = PostgreSqlQueryBuilder.GetIntervalObservedQuery(
            TableName, TableAlias, JoinTableName, JoinTableAlias, query);

        await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);
        for (var index = 0; index < timeSeries.Count; index++)
        {
            var timeSeriesInstance = await instanceRepository.GetAsync(
                dataContainer, timeSeries[index].Id, TimeSeriesDataSampleDouble, cancellationToken);

            var dataSamples = await PostgreSqlDataSampleAccessor<double>.GetDataSamplesWithInIntervalAsync(
                connection, query, timeSeriesInstance, sqlQueryGetIntervalQuery, valueReader,
                cancellationToken);

            results[index] = new TimeSeriesDataSamples<double>(timeSeries[index], dataSamples);
        }

        return results;
    }

    /// <summary>
    /// Resolves all instances first, deletes per series concurrently, then refreshes the instances
    /// whose first or last sample time fell inside the deleted interval. Task.WhenAll keeps the
    /// per-series counts in criteria order.
    /// </summary>
    public async Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(
        TimeSeriesDataContainer dataContainer,
        TimeSeriesDataSamplesDeletionCriteria criteria,
        TimeSeriesDataSamplesDeletionOptions deletionOptions,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(criteria, nameof(criteria));
        ValidationHelper.IsNotNull(deletionOptions, nameof(deletionOptions));

        IList<TimeSeriesToDelete> timeSeriesToDeleteList = new List<TimeSeriesToDelete>();
        var deleteDataSampleQuery = PostgreSqlQueryBuilder.GetDeleteDataSampleQuery(TableName);

        var deleted = new List<DeletedTimeSeriesDataSamplesResult>();
        foreach (var timeSeriesCriteria in criteria.TimeSeries)
        {
            var instance = await instanceRepository.GetAsync(
                dataContainer, timeSeriesCriteria.TimeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);

            timeSeriesToDeleteList.Add(new TimeSeriesToDelete(instance.Id, timeSeriesCriteria));
        }

        // Handle time series concurrency with Task.WhenAll
        var timeSeriesResult = await Task.WhenAll(timeSeriesToDeleteList.Select(ts => ExecuteDeletionQueryAsync(ts, deleteDataSampleQuery, cancellationToken)));

        deleted.AddRange(timeSeriesResult);

        // If two results carry equal TimeSeries keys, ToDictionary throws and no refresh happens,
        // even though the deletions have already run.
        var deletedTimeSeriesDataSamplesResults = deleted.ToDictionary(r => r.TimeSeries);
        var timeSeriesInstancesToRefresh = new HashSet<TimeSeriesInstance>();
        foreach (var timeSeriesCriteria in criteria.TimeSeries)
        {
            // Series that lost no samples cannot have stale boundary times and are skipped.
            if (deletedTimeSeriesDataSamplesResults.TryGetValue(timeSeriesCriteria.TimeSeries, out var deletedResultsForTimeSeries) &&
                deletedResultsForTimeSeries.Count > 0
               )
            {
                var instance = await instanceRepository.GetAsync(dataContainer,
                    deletedResultsForTimeSeries.TimeSeries.Id,
                    TimeSeriesDataSampleDouble,
                    cancellationToken);
                var refreshNeeded = false;

                // Deleting only interior samples leaves the span valid: with a span of 01:00 to
                // 05:00, deleting 02:00 to 03:00 needs no refresh, while deleting 00:00 to 02:00
                // covers the first time and does.
                var intervalTime = timeSeriesCriteria.Criteria.IntervalTime;
                if (instance.FirstDataSampleTime.HasValue)
                {
                    if (intervalTime.Contains(instance.FirstDataSampleTime.Value))
                    {
                        refreshNeeded = true;
                    }
                }
                if (instance.LastDataSampleTime.HasValue)
                {
                    if (intervalTime.Contains(instance.LastDataSampleTime.Value))
                    {
                        refreshNeeded = true;
                    }
                }
                if (refreshNeeded)
                {
                    timeSeriesInstancesToRefresh.Add(instance);
                }
            }
        }

        if (timeSeriesInstancesToRefresh.Count > 0)
        {
            // One refresh call covers all affected instances.
            await instanceRepository
                            .RefreshAsync(dataContainer,
                                timeSeriesInstancesToRefresh,
                                TimeSeriesDataSampleDouble,
                                cancellationToken);
        }

        return new DeletedDataSamplesResult(deleted);
    }

    /// <summary>
    /// Repeats the delete statement until a pass removes nothing and sums the counts; if passes
    /// return 1000, 1000, 500 and 0, the total is 2500 after four passes.
    /// </summary>
    private async Task<DeletedTimeSeriesDataSamplesResult> ExecuteDeletionQueryAsync(TimeSeriesToDelete timeSeriesToDelete, string deleteDataSampleQuery, CancellationToken cancellationToken)
    {
        // An open interval start becomes DateTime.MinValue; the end is passed as given.
        var queryParameters = new
        {
            instanceId = timeSeriesToDelete.InstanceId,
            queryStartTime = timeSeriesToDelete.Criteria.IntervalTime.Start ?? DateTime.MinValue,
            queryEndTime = timeSeriesToDelete.Criteria.IntervalTime.End,
            blockSizeDataSamplesDeletion = repositoryOptions.Value.BlockSizeDataSamplesDeletion
        };
        // Each concurrent deletion needs its own connection, since one Npgsql connection runs only
        // one command at a time.
        await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);
        var deletedDataSamplesCount = 0;
        int deletedCount;
        do
        {
            deletedCount = await connection.ExecuteAsync(deleteDataSampleQuery, queryParameters);

            deletedDataSamplesCount += deletedCount;
        } while (deletedCount > 0);

        return new DeletedTimeSeriesDataSamplesResult(timeSeriesToDelete.TimeSeries, deletedDataSamplesCount);
    }

    /// <summary>
    /// Calls delete_data_sample_records_double once per series, each on a new connection with no
    /// explicit transaction, and reports progress after each call.
    /// </summary>
    public async Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer,
        TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
        TimeSeriesDataSamplesStatusRecordsDeletionOptions deletionOptions,
        CancellationToken cancellationToken = default)
    {
        var progress = 0;
        var timeSeriesInstancesToRefresh = new HashSet<TimeSeriesInstance>();
        foreach (var timeSeriesCriteria in criteria.TimeSeries)
        {
            var instance = await instanceRepository.GetAsync(
                dataContainer, timeSeriesCriteria.TimeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);
            // Every listed instance is queued for refresh whether or not the procedure removed
            // anything.
            timeSeriesInstancesToRefresh.Add(instance);
            await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);
            {
                // Status goes in as its priority number, and criteria.NewUpdatedTime is shared by
                // all series.
                var parameter = new
                {
                    instanceId = instance.Id,
                    startTime = timeSeriesCriteria.Criteria.IntervalTime.Start,
                    endTime = timeSeriesCriteria.Criteria.IntervalTime.End,
                    status = timeSeriesCriteria.Criteria.Status.Priority,
                    newUpdatedTime = criteria.NewUpdatedTime,
                };
                var deleteDataSampleRecordsFunction = "CALL delete_data_sample_records_double(@instanceId, @startTime, @endTime, @status, @newUpdatedTime)";
                await connection.ExecuteAsync(deleteDataSampleRecordsFunction, parameter);

                progress++;
                // Reports series processed so far against the total, for example 2 of 5 after the
                // second call.
                deletionOptions.Progress.Report(progress, criteria.TimeSeries.Count);
            }
        }

        if (timeSeriesInstancesToRefresh.Count > 0)
        {
            await instanceRepository
                .RefreshAsync(
                    dataContainer,
                    timeSeriesInstancesToRefresh,
                    TimeSeriesDataSampleDouble,
                    cancellationToken);
        }
    }

    /// <summary>
    /// Writes only LastComputeTime and LockTime, and only when either differs from the stored
    /// instance.
    /// </summary>
    public async Task SavePropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<double> timeSeries, ITimeSeriesPersistableProperties properties,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(properties, nameof(properties));

        var propertiesToUpdate = await instanceRepository.GetAsync(dataContainer, timeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);
        if (propertiesToUpdate.LastComputeTime == properties.LastComputeTime
            && propertiesToUpdate.LockTime == properties.LockTime)
        {
            return;
        }

        // The fetched instance object is changed before the write, so it holds the new values even
        // if the update below fails.
        propertiesToUpdate.LastComputeTime = properties.LastComputeTime;
        propertiesToUpdate.LockTime = properties.LockTime;

        var updateTimeSeriesInstanceQuery = PostgreSqlInstanceQueryBuilder.UpdateTimeSeriesInstanceQuery;

        var parameter = new
        {
            InstanceId = propertiesToUpdate.Id,
            LastComputeTime = properties.LastComputeTime,
            LockTime = properties.LockTime
        };

        await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);
        await connection.ExecuteAsync(updateTimeSeriesInstanceQuery, parameter);
    }

    /// <summary>
    /// The instance record itself serves as the properties object.
    /// </summary>
    public async Task<ITimeSeriesProperties> GetPropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<double> timeSeries,
        CancellationToken cancellationToken = default)
    {
        return await instanceRepository.GetAsync(dataContainer, timeSeries.Id, TimeSeriesDataSampleDouble, cancellationToken);
    }

    /// <summary>
    /// Holds nothing to release; connections are opened and disposed within each operation.
    /// </summary>
    public void Dispose()
    {
    }
}
