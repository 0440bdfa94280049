/*
 * Stores, reads and deletes binary-valued time-series data samples in PostgreSQL, mapping each
 * logical time series to an instance row through the instance repository under the
 * TimeSeriesDataSampleBinary key. Saving deduplicates incoming samples by time and calls the
 * add_data_sample_binary database function once per sample inside one transaction per series. It
 * then rebuilds each saved sample, with its status records and tags, from the rows that function
 * returns. Reads and deletes work on instance ids, and any write that can move an instance's first
 * or last sample time is followed by a cache refresh or a refresh of that instance.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Npgsql;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.DataSamples;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using System;
using Microsoft.FeatureManagement;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ValidationHelper = RallavikSystems.Em2s.ValidationHelper;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Binary.Observed;

/// <summary>
/// Represents a PostgreSql Repository to access and modify a TimeSeries.
/// You'll also need to create associated functions(sql orders).
/// </summary>
/// <typeparam name="TValue">The value type of the TimeSeries.</typeparam>
public class BinaryPostgreSqlTimeSeriesRepository<TValue> : ITimeSeriesRepository<TValue>, IDisposable
{
    /// <summary>
    /// Column name at which Dapper splits each row returned by add_data_sample_binary into the data
    /// sample part and the status record part.
    /// </summary>
    private const string StatusRecordUpdatedTime = "Status_Record_Updated_Time";
    /// <summary>
    /// Key passed with every instance repository call so that lookups and refreshes target the
    /// binary sample storage.
    /// </summary>
    private const string TimeSeriesDataSampleBinary = "TimeSeriesDataSampleBinary";
    /// <summary>
    /// Quoted schema-qualified table names and their aliases, handed to the query builders for
    /// reads and deletes.
    /// </summary>
    private const string TableName = @"em2s.""TimeSeriesDataSampleBinary""";
    private const string TableAlias = "tsdsb";
    private const string JoinTableName = @"em2s.""TimeSeriesDataSampleStatusRecordBinary""";
    private const string JoinTableAlias = "tsdsrb";

    private readonly ITimeSeriesInstanceRepository instanceRepository;
    private readonly IOptions<TimeSeriesRepositoryOptions> repositoryOptions;
    private readonly ILogger<BinaryPostgreSqlTimeSeriesRepository<TValue>> logger;
    /// <summary>
    /// Obtained once from the provider in the constructor; every operation opens and disposes its
    /// own connections from it.
    /// </summary>
    private readonly NpgsqlDataSource dataSource;
    /// <summary>
    /// Serves every read whose query carries a SnapshotTime, so this class only answers reads of
    /// current data.
    /// </summary>
    private readonly IHistoryTimeSeriesRepository<TValue> historyTimeSeriesPostgreSqlRepository;
    private readonly IFeatureManager featureManager;
    /// <summary>
    /// Converts sample values to and from the byte[] stored in the database; writes cast its output
    /// to byte[].
    /// </summary>
    private readonly IDataSampleValueConverter<TValue> valueConverter;
    private readonly IValueReader<TValue> valueReader;

    /// <summary>
    /// Initializes a new instance of the <see cref="BinaryPostgreSqlTimeSeriesRepository{TValue}"/> class.
    /// </summary>
    public BinaryPostgreSqlTimeSeriesRepository(
        ITimeSeriesInstanceRepository instanceRepository, Em2sNpgsqlDataSourceProvider provider, IOptions<TimeSeriesRepositoryOptions> repositoryOptions,
        ILogger<BinaryPostgreSqlTimeSeriesRepository<TValue>> logger,
        IHistoryTimeSeriesRepository<TValue> historyTimeSeriesPostgreSqlRepository, IFeatureManager featureManager,
        IDataSampleValueConverter<TValue> valueConverter, IValueReader<TValue> valueReader)
    {
        // Only the options are checked here; the other dependencies are stored as given.
        ValidationHelper.IsNotNull(repositoryOptions, nameof(repositoryOptions));
        this.instanceRepository = instanceRepository;
        this.repositoryOptions = repositoryOptions;
        this.logger = logger;
        this.historyTimeSeriesPostgreSqlRepository = historyTimeSeriesPostgreSqlRepository;
        this.featureManager = featureManager;
        this.valueConverter = valueConverter;
        this.valueReader = valueReader;
        this.dataSource = provider.GetDataSource();
    }

    /// <inheritdoc />
    public async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer,
        IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeriesDataSamples, nameof(timeSeriesDataSamples));
        var savedTimeSeriesDataSamples = new List<SavedTimeSeriesDataSamples<TValue>>(timeSeriesDataSamples.Count);
        // Read once per call, then handed to the database function as
        // do_not_return_saved_samples_parameter for every sample in every series.
        bool disableTimeSeriesDataSampleChangesetOnSave = await featureManager.IsEnabledAsync("DisableTimeSeriesDataSampleChangesetOnSave");
        // Shared by all tag serializations in this call; properties with null values are left out
        // of the tag JSON.
        JsonSerializerOptions jsonSerializerOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        foreach (TimeSeriesDataSamples<TValue> dataSamples in timeSeriesDataSamples)
        {
            // The instance is fetched even for series with no samples, so an unknown series is
            // handled by the instance repository before the empty check.
            TimeSeriesInstance timeSeriesInstance = await this.instanceRepository.GetAsync(dataContainer, dataSamples.TimeSeries.Id, TimeSeriesDataSampleBinary, cancellationToken);

            // A series with no samples gets no connection or transaction and is reported with an
            // empty saved list.
            if (dataSamples.DataSamples.Count > 0)
            {
                // Example: samples at 09:00, 10:00 and again 10:00 give two entries, with min
                // 09:00 and max 10:00.
                Dictionary<DateTime, DataSample<TValue>> uniqueDataSamplesByUpdatedTime = UniqueDataSamplesByUpdatedTime(dataSamples, out DateTime minimumDataSampleTime, out DateTime maximumDataSampleTime);
                Dictionary<DateTime, DataSample<TValue>> finalDataSamples = new(uniqueDataSamplesByUpdatedTime.Values.Count);

                // Each series gets its own connection and transaction, so a failure in a later
                // series leaves earlier series committed before the exception propagates.
                await using NpgsqlConnection connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
                await using (var transaction = await connection.BeginTransactionAsync(cancellationToken))
                {
                    await this.SaveUsingFunctionReturningDataAsync(
                            connection,
                            transaction,
                            timeSeriesInstance,
                            uniqueDataSamplesByUpdatedTime,
                            finalDataSamples,
                            jsonSerializerOptions,
                            disableTimeSeriesDataSampleChangesetOnSave,
                            cancellationToken);
                }

                // The result keeps one entry per unique input time, pairing the requested sample
                // with what the database returned for that time.
                var dataSamplesSaved = new List<SavedDataSample<TValue>>(uniqueDataSamplesByUpdatedTime.Values.Count);
                dataSamplesSaved.AddRange(uniqueDataSamplesByUpdatedTime.Values.Select(dataSample =>
                {
                    if (finalDataSamples.TryGetValue(dataSample.Time, out DataSample<TValue> finalDataSample))
                    {
                        return new SavedDataSample<TValue>(dataSample, finalDataSample);
                    }
                    // When the function returned nothing for a time, for example when changesets
                    // are disabled, the requested sample is paired with itself.
                    return new SavedDataSample<TValue>(dataSample, dataSample);
                }));
                savedTimeSeriesDataSamples.Add(new SavedTimeSeriesDataSamples<TValue>(dataSamples.TimeSeries, dataSamplesSaved));
                // Compares the saved range with the instance's cached first and last sample times
                // and refreshes the cache only for bounds that widen.
                if (uniqueDataSamplesByUpdatedTime.Values.Count > 0)
                {
                    (DateTime? firstDataSampleTime, DateTime? lastDataSampleTime) = GetUpdatedTimes(timeSeriesInstance, minimumDataSampleTime, maximumDataSampleTime);
                    // Example: instance spans 08:00 to 12:00 and samples span 09:00 to 13:00,
                    // giving (null, 13:00), so only the last time is refreshed.
                    if (firstDataSampleTime.HasValue || lastDataSampleTime.HasValue)
                    {
                        await this.instanceRepository.RefreshCacheAsync(dataContainer, dataSamples.TimeSeries.Id,
                            firstDataSampleTime, lastDataSampleTime, TimeSeriesDataSampleBinary, cancellationToken);
                    }
                }
            }
            else
            {
                savedTimeSeriesDataSamples.Add(new SavedTimeSeriesDataSamples<TValue>(dataSamples.TimeSeries, Array.Empty<SavedDataSample<TValue>>()));
            }
        }

        // Entries follow the order of the input series, one per series, including empty ones.
        return new SavedDataSamplesResult<TValue>(savedTimeSeriesDataSamples);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
        IReadOnlyList<ITimeSeries<TValue>> timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        // Any snapshot query is answered entirely by the history repository, bypassing this table.
        if (query.SnapshotTime.HasValue)
        {
            return await this.historyTimeSeriesPostgreSqlRepository.GetDataSamplesAsync(dataContainer, timeSeries, query, cancellationToken);
        }

        var timeSeriesDataSamples = new TimeSeriesDataSamples<TValue>[timeSeries.Count];
        // The SQL text is built once from the query and reused for every series; only the instance
        // differs per call.
        string select = PostgreSqlQueryBuilder.GetInstantObservedQuery(TableName, TableAlias, JoinTableName, JoinTableAlias, query);

        await using NpgsqlConnection connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
        // Series are read one after another on the single open connection, and results land at the
        // same index as their input series.
        for (int i = 0; i < timeSeries.Count; i++)
        {
            TimeSeriesInstance instance = await this.instanceRepository.GetAsync(dataContainer, timeSeries[i].Id, TimeSeriesDataSampleBinary, cancellationToken);
            IEnumerable<DataSample<TValue>> dataSamples = await PostgreSqlDataSampleAccessor<TValue>.GetDataSamplesForInstantAsync(connection, query, instance, select, this.valueReader, cancellationToken);
            timeSeriesDataSamples[i] = new TimeSeriesDataSamples<TValue>(timeSeries[i], dataSamples);
        }

        return timeSeriesDataSamples;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
        IReadOnlyList<ITimeSeries<TValue>> timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(query, nameof(query));

        // Same snapshot routing as the instant overload, using the interval query instead.
        if (query.SnapshotTime.HasValue)
        {
            return await this.historyTimeSeriesPostgreSqlRepository.GetDataSamplesAsync(dataContainer, timeSeries, query, cancellationToken);
        }

        var timeSeriesDataSamples = new TimeSeriesDataSamples<TValue>[timeSeries.Count];
        string select = PostgreSqlQueryBuilder.GetIntervalObservedQuery(TableName, TableAlias, JoinTableName, JoinTableAlias, query);

        await using NpgsqlConnection connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
        // Same sequential per-series loop as the instant read, each step returning the samples
        // inside the query interval.
        for (int i = 0; i < timeSeries.Count; i++)
        {
            TimeSeriesInstance instance = await this.instanceRepository.GetAsync(dataContainer, timeSeries[i].Id, TimeSeriesDataSampleBinary, cancellationToken);
            IEnumerable<DataSample<TValue>> dataSamples = await PostgreSqlDataSampleAccessor<TValue>.GetDataSamplesWithInIntervalAsync(connection, query, instance, select, this.valueReader, cancellationToken);
            timeSeriesDataSamples[i] = new TimeSeriesDataSamples<TValue>(timeSeries[i], dataSamples);
        }
        
        return timeSeriesDataSamples;
    }

    /// <summary>
    /// Keeps one sample per Time, preferring the later UpdatedTime, and reports the earliest and
    /// latest Time among the kept samples.
    /// </summary>
    private static Dictionary<DateTime, DataSample<TValue>> UniqueDataSamplesByUpdatedTime(
        TimeSeriesDataSamples<TValue> dataSamples,
        out DateTime minimumDataSampleTime,
        out DateTime maximumDataSampleTime)
    {
        var uniqueDataSamplesByUpdatedTime = new Dictionary<DateTime, DataSample<TValue>>(dataSamples.DataSamples.Count);
        // Seeded with the opposite extremes so the first sample always replaces both; with no
        // samples they stay inverted.
        minimumDataSampleTime = DateTimeHelper.UtcMaxValueInSeconds;
        maximumDataSampleTime = DateTimeHelper.UtcMinValueInSeconds;
        foreach (DataSample<TValue> dataSample in dataSamples.DataSamples)
        {
            // TryAdd fails only for a repeated Time; the bounds are updated only on first
            // insertion, which is enough because a repeat has the same Time.
            if (!uniqueDataSamplesByUpdatedTime.TryAdd(dataSample.Time, dataSample))
            {
                // Strictly later wins, so on equal UpdatedTime the sample met first is kept.
                if (uniqueDataSamplesByUpdatedTime[dataSample.Time].UpdatedTime < dataSample.UpdatedTime)
                {
                    uniqueDataSamplesByUpdatedTime[dataSample.Time] = dataSample;
                }
            }
            else
            {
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
    /// Returns a new first time only if the instance has none or the minimum is earlier, and a new
    /// last time only if it has none or the maximum is later; otherwise null.
    /// </summary>
    private static (DateTime?, DateTime?) GetUpdatedTimes(ITimeSeriesProperties timeSeriesInstance, DateTime minimumDataSampleTime, DateTime maximumDataSampleTime)
    {
        DateTime? newFirstDataSampleTime = null;
        DateTime? newLastDataSampleTime = null;
        if (!timeSeriesInstance.FirstDataSampleTime.HasValue ||
            minimumDataSampleTime < timeSeriesInstance.FirstDataSampleTime.Value)
        {
            newFirstDataSampleTime = minimumDataSampleTime;
        }

        if (!timeSeriesInstance.LastDataSampleTime.HasValue ||
            maximumDataSampleTime > timeSeriesInstance.LastDataSampleTime.Value)
        {
            newLastDataSampleTime = maximumDataSampleTime;
        }

        return (newFirstDataSampleTime, newLastDataSampleTime);
    }

    /// <summary>
    /// Writes all unique samples for one instance and fills finalDataSamples, keyed by time, with
    /// what the database reports back.
    /// </summary>
    private async Task SaveUsingFunctionReturningDataAsync(
        NpgsqlConnection connection,
        DbTransaction transaction,
        TimeSeriesInstance timeSeriesInstance,
        Dictionary<DateTime, DataSample<TValue>> uniqueDataSamplesByUpdatedTime,
        IDictionary<DateTime, DataSample<TValue>> finalDataSamples,
        JsonSerializerOptions options,
       bool disableTimeSeriesDataSampleChangesetOnSave,
        CancellationToken cancellationToken)
    {
        try
        {
            // Samples are sent in blocks sized by BlockSizeDataSamplesSaving, but all blocks share
            // the one transaction committed below.
            foreach (IReadOnlyList<DataSample<TValue>> dataSamplesBlock in uniqueDataSamplesByUpdatedTime.Values.Split(this.repositoryOptions.Value.BlockSizeDataSamplesSaving))
            {
                foreach (DataSample<TValue> dataSampleSaved in await this.SaveEachDataSampleAsync(connection, timeSeriesInstance, dataSamplesBlock, options, disableTimeSeriesDataSampleChangesetOnSave, cancellationToken))
                {
                    // Add throws if two returned samples share a time, which would abort and roll
                    // back the whole series.
                    finalDataSamples.Add(dataSampleSaved.Time, dataSampleSaved);
                }
            }

            // Committed only after every block succeeded, so the series is saved all or nothing.
            await transaction.CommitAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            // Any failure, cancellation included, is logged, rolled back and rethrown to the
            // caller.
            this.logger.LogWarning(exception, "The data has not been saved");
            await transaction.RollbackAsync(cancellationToken);
            throw;
        }
    }

    /// <summary>
    /// Issues one add_data_sample_binary call per sample and returns the samples the function
    /// reports as stored, rebuilt from its rows.
    /// </summary>
    private async Task<List<DataSample<TValue>>> SaveEachDataSampleAsync(
        NpgsqlConnection connection,
        TimeSeriesInstance timeSeriesInstance,
        IEnumerable<DataSample<TValue>> dataSamplesBlock,
        JsonSerializerOptions jsonSerializerOptions,
        bool disableTimeSeriesDataSampleChangesetOnSave,
        CancellationToken cancellationToken)
    {
        var dataSamplesSaved = new List<DataSample<TValue>>();
        foreach (DataSample<TValue> dataSample in dataSamplesBlock)
        {
            // Fresh for each sample; groups the rows returned for this one call by their
            // Inserted_Time.
            var uniqueDataSamplePersistenceDtos = new Dictionary<DateTime, DataSamplePersistenceDto<byte[]>>();
            string? tags = null;
            // A sample without tags sends null instead of an empty JSON array.
            if (dataSample.Tags.Count > 0)
            {
                tags = JsonSerializer.Serialize(dataSample.Tags, jsonSerializerOptions);
            }
            // Row shape passed to the database function as a single object parameter; Status is
            // sent as the status priority and Quality as its byte value.
            PostgreSqlTimeSeriesDataSampleBinary dataSampleParams = new()
            {
                Time = dataSample.Time,
                UpdatedTime = dataSample.UpdatedTime,
                Status = dataSample.Status.Priority,
                IsIgnored = dataSample.IsIgnored,
                IsValid = dataSample.IsValid,
                Quality = (byte)dataSample.Quality,
                Tags = tags
            };

            // A missing sample is written with a null value; otherwise the converter's output must
            // be a byte[] or the cast throws.
            if (dataSample.IsMissing)
            {
                dataSampleParams.Value = null;
            }
            else
            {
                dataSampleParams.Value = (byte[])this.valueConverter.ConvertTo(dataSample.Value!);
            }

            var insertQuery = new NpgsqlCommand("SELECT * FROM add_data_sample_binary(@instanceId, @do_not_return_saved_samples_parameter, @dataSamples)", connection);
            // The command only supplies its SQL text here; Dapper runs the query on the connection
            // with its own parameters.
            await using (insertQuery)
            {
                var parameters = new DynamicParameters();
                parameters.Add("instanceId", timeSeriesInstance.Id);
                parameters.Add("do_not_return_saved_samples_parameter", disableTimeSeriesDataSampleChangesetOnSave);
                parameters.Add("dataSamples", dataSampleParams, System.Data.DbType.Object);
                var commandDefinition = new CommandDefinition(insertQuery.CommandText, parameters, flags: CommandFlags.Buffered, cancellationToken: cancellationToken);
                // Multi-mapping splits each row at Status_Record_Updated_Time, so one data sample
                // can arrive over several rows, one per status record.
                await connection.QueryAsync<DataSamplePersistenceDto<byte[]>, StatusRecordPersistenceDto<byte[]>, DataSamplePersistenceDto<byte[]>>(commandDefinition, (dataSampleDto, statusRecordDto) =>
                {
                    // The first row for a time becomes the kept DTO and gets an empty status
                    // record list; later rows for that time only add their status record.
                    if (!uniqueDataSamplePersistenceDtos.TryGetValue(dataSampleDto.Inserted_Time, out var uniqueDto))
                    {
                        uniqueDto = dataSampleDto;
                        uniqueDto.StatusRecordPersistenceDtos = new List<StatusRecordPersistenceDto<byte[]>>();
                        uniqueDataSamplePersistenceDtos.Add(uniqueDto.Inserted_Time, uniqueDto);
                    }

                    // Dapper yields null for the status part when all its columns are null, which
                    // happens for a sample with no status records.
                    if (statusRecordDto != null)
                    {
                        uniqueDto.StatusRecordPersistenceDtos?.Add(statusRecordDto);
                    }

                    return dataSampleDto;
                }, splitOn: StatusRecordUpdatedTime);

                // Null when the function returned no rows, so nothing is added for this sample;
                // throws if rows carry more than one Inserted_Time.
                var result = uniqueDataSamplePersistenceDtos.Values.SingleOrDefault();
                // A stored value means a present sample; a null value with a row present means the
                // database holds it as missing.
                if (result?.Value != null)
                {
                    TValue dataSampleSavedValue = this.valueConverter.ConvertFrom(result.Value);
                    // Database timestamps are marked as UTC before building, and Status and
                    // Quality are mapped back from their stored numbers.
                    DataSampleBuilder<TValue> dataSampleSaved = new DataSampleBuilder<TValue>(DateTime.SpecifyKind(result.Inserted_Time, DateTimeKind.Utc), dataSampleSavedValue)
                        .WithUpdatedTime(DateTime.SpecifyKind(result.Updated_Time, DateTimeKind.Utc))
                        .WithStatus(DataSampleStatus.FromPriority((byte)result.Status))
                        .WithIgnoredState(result.Is_Ignored)
                        .WithValidity(result.Is_Valid)
                        .WithQuality((DataSampleQuality)result.Quality);

                    if (result.StatusRecordPersistenceDtos != null)
                    {
                        foreach (var statusRecordPersistenceDto in result.StatusRecordPersistenceDtos)
                        {
                            this.AddStatusRecord(statusRecordPersistenceDto, dataSampleSaved);
                        }
                    }

                    AddTags(result, dataSampleSaved);

                    dataSamplesSaved.Add(dataSampleSaved);
                }
                else if (result != null)
                {
                    // Same rebuild as above, but as a missing sample; the status record list here
                    // was set when the DTO was first added, so it is not null.
                    DataSampleBuilder<TValue> dataSampleSaved = DataSampleBuilder<TValue>.CreateMissing(DateTime.SpecifyKind(result.Inserted_Time, DateTimeKind.Utc))
                        .WithUpdatedTime(DateTime.SpecifyKind(result.Updated_Time, DateTimeKind.Utc))
                        .WithStatus(DataSampleStatus.FromPriority((byte)result.Status))
                        .WithIgnoredState(result.Is_Ignored)
                        .WithValidity(result.Is_Valid)
                        .WithQuality((DataSampleQuality)result.Quality);

                    foreach (var statusRecordPersistenceDto in result.StatusRecordPersistenceDtos)
                    {
                        this.AddStatusRecord(statusRecordPersistenceDto, dataSampleSaved);
                    }

                    AddTags(result, dataSampleSaved);

                    dataSamplesSaved.Add(dataSampleSaved);
                }
            }
        }

        return dataSamplesSaved;
    }

    /// <summary>
    /// Copies the tag JSON stored on the sample row into the builder, adding a valued tag or a
    /// name-only tag depending on whether Value is null.
    /// </summary>
    private static void AddTags(DataSamplePersistenceDto<byte[]> result, DataSampleBuilder<TValue> dataSampleSaved)
    {
        if (result.Tags != null)
        {
            // Assumes non-null tag text deserializes to a list; a JSON null would make the loop
            // below fail.
            List<TagPersistenceDto>? persistentTags = JsonSerializer.Deserialize<List<TagPersistenceDto>>(result.Tags);
            foreach (TagPersistenceDto persistenceTag in persistentTags!)
            {
                if (persistenceTag.Value != null)
                {
                    dataSampleSaved.Tags.Add(persistenceTag.Name, persistenceTag.Value);
                }
                else
                {
                    dataSampleSaved.Tags.Add(persistenceTag.Name);
                }
            }
        }
    }

    /// <summary>
    /// Adds one status record to the builder's RecordByStatus, keyed by the record's status; rows
    /// without an updated time are skipped as empty.
    /// </summary>
    private void AddStatusRecord(StatusRecordPersistenceDto<byte[]> statusRecordPersistenceDto, DataSampleBuilder<TValue> dataSampleBuilder)
    {
        if (statusRecordPersistenceDto.Status_Record_Updated_Time.HasValue)
        {
            var statusUpdatedTime = DateTime.SpecifyKind(statusRecordPersistenceDto.Status_Record_Updated_Time.Value, DateTimeKind.Utc);
            DataSampleRecordBuilder<TValue> dataSampleStatusRecordBuilder;
            // A null stored value becomes a missing record for that status; any other value goes
            // through the converter.
            if (object.Equals(statusRecordPersistenceDto.Status_Record_Value, null))
            {
                dataSampleStatusRecordBuilder = dataSampleBuilder.RecordByStatus.SetMissing(DataSampleStatus.FromPriority((byte)statusRecordPersistenceDto.Status_Record_Status));
            }
            else
            {
                dataSampleStatusRecordBuilder = dataSampleBuilder.RecordByStatus.Set(
                    DataSampleStatus.FromPriority((byte)statusRecordPersistenceDto.Status_Record_Status),
                    this.valueConverter.ConvertFrom(statusRecordPersistenceDto.Status_Record_Value));
            }

            // Tags are applied before the remaining properties; includeTags is always true on this
            // path.
            AddStatusRecordTag(true, statusRecordPersistenceDto, dataSampleStatusRecordBuilder);

            dataSampleStatusRecordBuilder.WithUpdatedTime(statusUpdatedTime);
            dataSampleStatusRecordBuilder.WithValidity(statusRecordPersistenceDto.Status_Record_Is_Valid);
            dataSampleStatusRecordBuilder.WithQuality((DataSampleQuality)statusRecordPersistenceDto.Status_Record_Quality);
            dataSampleStatusRecordBuilder.WithIgnoredState(statusRecordPersistenceDto.Status_Record_Is_Ignored);
        }
    }

    /// <summary>
    /// Copies a status record's tag JSON into the record builder the same way AddTags does for
    /// samples, and does nothing when includeTags is false or there are no tags.
    /// </summary>
    private static void AddStatusRecordTag(bool includeTags, StatusRecordPersistenceDto<byte[]> statusRecordPersistenceDto, DataSampleRecordBuilder<TValue> dataSampleStatusRecordBuilder)
    {
        if (includeTags && statusRecordPersistenceDto.Status_Record_Tags != null)
        {
            List<TagPersistenceDto>? persistentTags = JsonSerializer.Deserialize<List<TagPersistenceDto>>(statusRecordPersistenceDto.Status_Record_Tags);
            foreach (var persistenceTag in persistentTags!)
            {
                if (persistenceTag.Value != null)
                {
                    dataSampleStatusRecordBuilder.Tags.Add(persistenceTag.Name, persistenceTag.Value);
                }
                else
                {
                    dataSampleStatusRecordBuilder.Tags.Add(persistenceTag.Name);
                }
            }
        }
    }

    /// <inheritdoc />
    public async Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(
        TimeSeriesDataContainer dataContainer,
        TimeSeriesDataSamplesDeletionCriteria criteria,
        TimeSeriesDataSamplesDeletionOptions deletionOptions,
        CancellationToken cancellationToken = default)
    {
        // Resolves every instance first, deletes all series concurrently, then refreshes only
        // instances whose cached first or last sample time fell inside a deletion interval.
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(criteria, nameof(criteria));
        ValidationHelper.IsNotNull(deletionOptions, nameof(deletionOptions));
        IList<TimeSeriesToDelete> timeSeriesToDeleteList = new List<TimeSeriesToDelete>();
        // Built once and shared by all concurrent deletions; only the parameters differ per
        // series.
        string deleteDataSampleQuery = PostgreSqlQueryBuilder.GetDeleteDataSampleQuery(TableName);
        var deleted = new List<DeletedTimeSeriesDataSamplesResult>();
        foreach (var timeSeriesCriteria in criteria.TimeSeries)
        {
            var instance = await this.instanceRepository.GetAsync(dataContainer, timeSeriesCriteria.TimeSeries.Id, TimeSeriesDataSampleBinary, cancellationToken);

            timeSeriesToDeleteList.Add(new TimeSeriesToDelete(instance.Id, timeSeriesCriteria));
        }

        // Each series runs on its own pooled connection, and the call fails if any deletion fails,
        // after all tasks finish.
        DeletedTimeSeriesDataSamplesResult[] taskResult = await Task.WhenAll(timeSeriesToDeleteList.Select(ts => ExecuteDeletionQueryAsync(ts, deleteDataSampleQuery, cancellationToken)));

        deleted.AddRange(taskResult);

        // ToDictionary throws if the same series appears twice in the criteria, because results
        // are keyed by series.
        Dictionary<ITimeSeries, DeletedTimeSeriesDataSamplesResult> deletedTimeSeriesDataSamplesResults = deleted.ToDictionary(r => r.TimeSeries);
        var timeSeriesInstancesToRefresh = new HashSet<TimeSeriesInstance>();
        foreach (var timeSeriesCriteria in criteria.TimeSeries)
        {
            // Series with nothing deleted are skipped, as their cached bounds cannot have changed.
            if (deletedTimeSeriesDataSamplesResults.TryGetValue(timeSeriesCriteria.TimeSeries, out var timeSeriesResult) &&
                timeSeriesResult.Count > 0)
            {
                var instance = await this.instanceRepository.GetAsync(dataContainer, timeSeriesResult.TimeSeries.Id, TimeSeriesDataSampleBinary, cancellationToken);

                bool mustBeRefreshed = false;
                // Only a deleted range covering the cached first or last sample can move those
                // bounds, so only then is a refresh needed.
                var deletionIntervalTime = timeSeriesCriteria.Criteria.IntervalTime;
                if (instance.FirstDataSampleTime.HasValue)
                {
                    if (deletionIntervalTime.Contains(instance.FirstDataSampleTime.Value))
                    {
                        mustBeRefreshed = true;
                    }
                }

                if (instance.LastDataSampleTime.HasValue)
                {
                    if (deletionIntervalTime.Contains(instance.LastDataSampleTime.Value))
                    {
                        mustBeRefreshed = true;
                    }
                }

                if (mustBeRefreshed)
                {
                    timeSeriesInstancesToRefresh.Add(instance);
                }
            }
        }

        if (timeSeriesInstancesToRefresh.Count > 0)
        {
            // One batched refresh for all affected instances, after every deletion has completed.
            await this.instanceRepository.RefreshAsync(dataContainer, timeSeriesInstancesToRefresh, TimeSeriesDataSampleBinary, cancellationToken);
        }

        return new DeletedDataSamplesResult(deleted);
    }

    private async Task<DeletedTimeSeriesDataSamplesResult> ExecuteDeletionQueryAsync(TimeSeriesToDelete timeSeriesToDelete, string deleteDataSampleQuery, CancellationToken cancellationToken)
    {
        // An open start becomes DateTime.MinValue so the range reaches back to the earliest
        // sample; the end is passed through as given.
        var queryParameters = new
        {
            instanceId = timeSeriesToDelete.InstanceId,
            queryStartTime = timeSeriesToDelete.Criteria.IntervalTime.Start ?? DateTime.MinValue,
            queryEndTime = timeSeriesToDelete.Criteria.IntervalTime.End,
            blockSizeDataSamplesDeletion = this.repositoryOptions.Value.BlockSizeDataSamplesDeletion
        };
        await using NpgsqlConnection connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
        int deletedDataSamplesCount = 0;
        int affectedRows;
        // The query is run again until a pass affects no rows, and the count sums every pass; one
        // extra pass always returns zero.
        do
        {
            affectedRows = await connection.ExecuteAsync(deleteDataSampleQuery, queryParameters);
            deletedDataSamplesCount += affectedRows;
        }
        while (affectedRows > 0);

        // The result carries the logical series from the criteria, which the caller uses to match
        // results back.
        var deletedProperties = new DeletedTimeSeriesDataSamplesResult(timeSeriesToDelete.TimeSeries, deletedDataSamplesCount);
        return deletedProperties;
    }

    /// <inheritdoc />
    public async Task SavePropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries, ITimeSeriesPersistableProperties properties, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(properties, nameof(properties));

        // Nothing is written when both LastComputeTime and LockTime already equal the stored
        // instance values.
        TimeSeriesInstance instance = await this.instanceRepository.GetAsync(dataContainer, timeSeries.Id, TimeSeriesDataSampleBinary, cancellationToken);
        if (instance.LastComputeTime == properties.LastComputeTime && instance.LockTime == properties.LockTime)
        {
            return;
        }

        // The fetched instance object is updated in memory before the database update runs.
        instance.LastComputeTime = properties.LastComputeTime;
        instance.LockTime = properties.LockTime;
        var updateTimeSeriesInstanceQuery = PostgreSqlInstanceQueryBuilder.UpdateTimeSeriesInstanceQuery;
        var parameter = new { InstanceId = instance.Id, LastComputeTime = properties.LastComputeTime, LockTime = properties.LockTime };
        await using NpgsqlConnection connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
        await connection.ExecuteAsync(updateTimeSeriesInstanceQuery, parameter);
    }

    /// <inheritdoc />
    public async Task<ITimeSeriesProperties> GetPropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<TValue> timeSeries, CancellationToken cancellationToken = default)
    {
        // The instance itself is returned as the properties, including first and last sample times
        // and compute and lock times.
        return await this.instanceRepository.GetAsync(dataContainer, timeSeries.Id, TimeSeriesDataSampleBinary, cancellationToken);
    }

    /// <inheritdoc />
    public async Task DeleteDataSamplesStatusRecordsAsync(
        TimeSeriesDataContainer dataContainer,
        TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
        TimeSeriesDataSamplesStatusRecordsDeletionOptions deletionOptions,
        CancellationToken cancellationToken = default)
    {
        // Processes series one at a time, each on its own connection, reporting progress as the
        // number done out of the total count.
        int progress = 0;
        var timeSeriesInstancesToRefresh = new HashSet<TimeSeriesInstance>();
        foreach (var timeSeriesCriteria in criteria.TimeSeries)
        {
            var instance = await this.instanceRepository.GetAsync(dataContainer, timeSeriesCriteria.TimeSeries.Id, TimeSeriesDataSampleBinary, cancellationToken);
            // Every touched instance is refreshed at the end, whether or not the procedure removed
            // anything.
            timeSeriesInstancesToRefresh.Add(instance);
            await using NpgsqlConnection connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
            var parameters = new
            {
                instanceId = instance.Id,
                startTime = timeSeriesCriteria.Criteria.IntervalTime.Start,
                endTime = timeSeriesCriteria.Criteria.IntervalTime.End,
                status = timeSeriesCriteria.Criteria.Status.Priority,
                newUpdatedTime = criteria.NewUpdatedTime
            };
            // The procedure receives the interval, the status priority whose records are removed,
            // and the new updated time from the criteria.
            await connection.ExecuteAsync("CALL delete_data_sample_records_binary(@instanceId, @startTime, @endTime, @status, @newUpdatedTime)", parameters);
            progress++;
            deletionOptions.Progress.Report(progress, criteria.TimeSeries.Count);
        }

        if (timeSeriesInstancesToRefresh.Count > 0)
        {
            // Refresh runs only after all series were processed; a failure partway leaves earlier
            // series changed and unrefreshed.
            await this.instanceRepository.RefreshAsync(dataContainer, timeSeriesInstancesToRefresh, TimeSeriesDataSampleBinary, cancellationToken);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
    }
}
