/*
 * Saves and reads forecast data samples for time series in PostgreSQL, storing each sample value
 * as a byte array through the injected value converter. Saving works one series at a time: it
 * resolves the series instance, keeps one sample per time, splits the samples into blocks, and
 * calls a database function once per sample inside one transaction. It then pairs every input
 * sample with the sample the database returned for the same time. Reading fetches interval samples
 * series by series over one shared connection, while forecast times come from a single query
 * across all instances that is then grouped back to the requested series.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using Npgsql;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.DataSamples;
using RallavikSystems.Em2s.TimeSeries.ForecastData;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Forecast;
using System.Data;
using System.Text.Json;
using ForecastModel = RallavikSystems.Em2s.TimeSeries.ForecastData.Forecast;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Binary.Forecast;

/// <summary>
/// A forecast data sample repository using a PostgreSQL relational database for storage.
/// </summary>
public class BinaryPostgreSqlTimeSeriesForecastDataRepository<TValue> : ITimeSeriesForecastDataRepository<TValue>
{
    /// <summary>
    /// Instance type key passed to every instance repository lookup, so saving and both read paths
    /// resolve the same instance for a given series id.
    /// </summary>
    private const string TimeSeriesForecastBinary = "TimeSeriesForecastBinary";
    /// <summary>
    /// Table names are schema-qualified and double-quoted because the mixed-case identifiers would
    /// otherwise be folded to lower case by PostgreSQL.
    /// </summary>
    private const string TableForecastName = "em2s.\"TimeSeriesForecastBinary\"";
    private const string TableForecastAlias = "tsfb";
    private const string TableForecastSampleName = "em2s.\"TimeSeriesForecastDataSampleBinary\"";
    private const string TableForecastSampleAlias = "tsfdsb";
    private readonly ITimeSeriesInstanceRepository instanceRepository;
    private readonly IFeatureManager featureManager;
    private readonly NpgsqlDataSource dataSource;
    private readonly ILogger<BinaryPostgreSqlTimeSeriesForecastDataRepository<TValue>> logger;
    private readonly IOptions<TimeSeriesRepositoryOptions> repositoryOptions;
    private readonly IDataSampleValueConverter<TValue> valueConverter;
    private readonly IValueReader<TValue> valueReader;

    /// <summary>
    /// Initializes a new instance of the <see cref="BinaryPostgreSqlTimeSeriesForecastDataRepository{TValue}"/> class.
    /// </summary>
    public BinaryPostgreSqlTimeSeriesForecastDataRepository(
        ITimeSeriesInstanceRepository instanceRepository,
        IFeatureManager featureManager,
        Em2sNpgsqlDataSourceProvider provider,
        ILogger<BinaryPostgreSqlTimeSeriesForecastDataRepository<TValue>> logger,
        IOptions<TimeSeriesRepositoryOptions> repositoryOptions,
        IDataSampleValueConverter<TValue> valueConverter,
        IValueReader<TValue> valueReader)
    {
        this.instanceRepository = instanceRepository;
        this.featureManager = featureManager;
        // The data source is fetched once here and reused; every method opens its own connection
        // from it.
        this.dataSource = provider.GetDataSource();
        this.logger = logger;
        this.repositoryOptions = repositoryOptions;
        this.valueConverter = valueConverter;
        this.valueReader = valueReader;
    }

    /// <inheritdoc />
    public async Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples,
        CancellationToken cancellationToken = default)
    {
        var savedTimeSeriesForecastDataSamples = new List<SavedTimeSeriesForecastDataSamples<TValue>>(timeSeriesForecastDataSamples.Count);
        // Read once per save call and passed to the database function as doNotReturnSavedSamples
        // for every sample in every series.
        var disableTimeSeriesDataSampleChangesetOnSave = await featureManager.IsEnabledAsync("DisableTimeSeriesDataSampleChangesetOnSave");

        // Used only to serialize sample tags, leaving null properties out of the stored JSON.
        var jsonSerializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };

        foreach (var dataSamples in timeSeriesForecastDataSamples)
        {
            // A forecast with no samples still yields a result entry with an empty list, without
            // resolving the instance or opening a connection.
            if (dataSamples.Forecast.DataSamples.Count > 0)
            {
                // get the instance id
                var timeSeriesInstance = await instanceRepository.GetAsync(dataContainer, dataSamples.TimeSeries.Id, TimeSeriesForecastBinary, cancellationToken)
                    .ConfigureAwait(false);

                // For example, two samples at 10:00 with UpdatedTime 09:00 and 09:30 collapse to
                // the 09:30 one; the time range outputs are discarded here.
                var uniqueDataSamplesByUpdatedTime = UniqueDataSamplesByUpdatedTime(dataSamples, out _, out _);
                var finalForecastDataSamples = new Dictionary<DateTime, DataSample<TValue>>(uniqueDataSamplesByUpdatedTime.Count);

                // One connection and transaction per series, so a failure rolls back only the
                // current series; series handled earlier in the loop stay committed.
                await using var connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
                await using var transaction = await connection.BeginTransactionAsync(cancellationToken);

                try
                {
                    // Samples are sent in blocks sized by BlockSizeDataSamplesSaving, all within
                    // the same transaction.
                    foreach (var dataSamplesBlock in uniqueDataSamplesByUpdatedTime.Values.Split(repositoryOptions.Value.BlockSizeDataSamplesSaving))
                    {
                        // Each block is rewrapped with the same forecast so every database call
                        // carries the forecast time.
                        var forecastDataSamples = new ForecastDataSamples<TValue>(dataSamples.Forecast.Forecast, dataSamplesBlock);

                        var savedSamples = await SaveEachDataSampleAsync(
                            connection,
                            timeSeriesInstance,
                            forecastDataSamples,
                            jsonSerializerOptions,
                            disableTimeSeriesDataSampleChangesetOnSave,
                            cancellationToken);

                        foreach (var savedDataSample in savedSamples)
                        {
                            // Add throws if two returned samples share a time; being inside the
                            // try, that also rolls the series back.
                            finalForecastDataSamples.Add(savedDataSample.Time, savedDataSample);
                        }
                    }

                    // Commit happens only after every block has been saved, so a series is stored
                    // entirely or not at all.
                    await transaction.CommitAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    // The exception is logged at information level, the transaction rolled back,
                    // and the original exception rethrown to the caller.
                    this.logger.LogInformation(ex, "The data has not been saved");

                    await transaction.RollbackAsync(cancellationToken);
                    throw;
                }

                // Results are built from the deduplicated input, so the output has one entry per
                // distinct time, not per original sample.
                var savedDataSamples = new List<SavedDataSample<TValue>>(uniqueDataSamplesByUpdatedTime.Count);

                foreach (var sample in uniqueDataSamplesByUpdatedTime.Values)
                {
                    if (finalForecastDataSamples.TryGetValue(sample.Time, out var savedSample))
                    {
                        savedDataSamples.Add(new SavedDataSample<TValue>(sample, savedSample));
                    }
                    else
                    {
                        // When the database returned no sample for this time, the input sample
                        // stands in as both the requested and the saved sample.
                        savedDataSamples.Add(new SavedDataSample<TValue>(sample, sample));
                    }
                }

                savedTimeSeriesForecastDataSamples.Add(new SavedTimeSeriesForecastDataSamples<TValue>(dataSamples.TimeSeries, dataSamples.Forecast.Forecast, savedDataSamples));
            }
            else
            {
                savedTimeSeriesForecastDataSamples.Add(new SavedTimeSeriesForecastDataSamples<TValue>(dataSamples.TimeSeries, dataSamples.Forecast.Forecast,
                    Array.Empty<SavedDataSample<TValue>>()));
            }
        }

        return new SavedForecastDataSamplesResult<TValue>(savedTimeSeriesForecastDataSamples);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        var results = new TimeSeriesForecastDataSamples<TValue>[timeSeries.Count];

        // The interval SQL is built once and reused for every series in the request.
        var sqlQueryGetIntervalQuery = PostgreSqlQueryBuilder
            .GetIntervalForecast(TableForecastSampleName, TableForecastSampleAlias,
                TableForecastName, TableForecastAlias,
                query.DataSamplesQuery);

        // One connection serves all series sequentially; results keep the order of the requested
        // series.
        await using var connection = await this.dataSource.OpenConnectionAsync(cancellationToken);

        for (var i = 0; i < timeSeries.Count; i++)
        {
            var instance = await instanceRepository.GetAsync(dataContainer, timeSeries[i].Id, TimeSeriesForecastBinary, cancellationToken);
            var result = await PostgreSqlDataSampleAccessor<TValue>.GetForecastDataSamplesAsync(connection, query, instance, sqlQueryGetIntervalQuery, this.valueReader, cancellationToken);
            results[i] = new TimeSeriesForecastDataSamples<TValue>(timeSeries[i], result);
        }

        return results;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries> timeSeries, ForecastIntervalQuery query,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        // Maps instance ids back to requested series; Add throws if two requested series resolve
        // to the same instance id.
        var instanceMap = new Dictionary<int, ITimeSeries>(timeSeries.Count);

        foreach (var requestedTimeSeries in timeSeries)
        {
            var instance = await instanceRepository.GetAsync(dataContainer, requestedTimeSeries.Id, TimeSeriesForecastBinary, cancellationToken);
            instanceMap.Add(instance.Id, requestedTimeSeries);
        }

        var sqlTimes = PostgreSqlQueryBuilder.GetSelectForecastTimeQuery(TableForecastName);

        // The connection is disposed in the finally block below rather than through await using.
        var connection = await this.dataSource.OpenConnectionAsync(cancellationToken);
        try
        {
            var param = new DynamicParameters();
            // All instance ids are bound as one array parameter, so a single query covers every
            // requested series.
            param.Add("instanceIds", instanceMap.Keys.ToArray());
            param.Add("queryStartTime", query.StartTime);
            param.Add("queryEndTime", query.EndTime);

            var command = new CommandDefinition(
                commandText: sqlTimes,
                parameters: param,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            var result = await connection.QueryAsync<TimeSeriesForecastPersistenceDto>(command);

            // Every requested series gets an entry up front, so series with no forecasts in the
            // interval still appear with an empty list.
            var forecastsPerInstance = timeSeries.ToDictionary(ts => ts, _ => new List<ForecastModel>());

            foreach (var group in result.GroupBy(f => f.Instance_Id))
            {
                var ts = instanceMap[group.Key];
                // Stored times are marked as UTC and rounded to whole seconds before becoming
                // forecast models.
                List<ForecastModel> forecasts = group.Select(f => new ForecastModel(DateTimeHelper.RoundToSeconds(DateTime.SpecifyKind(f.Time, DateTimeKind.Utc)))).ToList();

                forecastsPerInstance[ts].AddRange(forecasts);
            }

            return forecastsPerInstance.Select(kvp => new TimeSeriesForecasts(kvp.Key, kvp.Value)).ToList();
        }
        finally
        {
            if (connection != null) await connection.DisposeAsync();
        }
    }

    /// <inheritdoc />
    public Task DeleteForecastDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer, TimeSeriesForecastDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, CancellationToken cancellationToken = default)
        => throw new NotImplementedException("To be implemented");

    /// <inheritdoc />
    public void Dispose()
    { }

    /// <summary>
    /// Returns the samples keyed by time, keeping for each time the one with the latest
    /// UpdatedTime; on a tie the first one seen stays because the comparison is strict. The out
    /// values give the earliest and latest distinct time: for times 10:00, 08:00 and 12:00 they are
    /// 08:00 and 12:00. With no samples, the minimum stays at the maximum sentinel and the maximum
    /// at the minimum sentinel.
    /// </summary>
    private static Dictionary<DateTime, DataSample<TValue>> UniqueDataSamplesByUpdatedTime(TimeSeriesForecastDataSamples<TValue> dataSamples,
        out DateTime minimumDataSampleTime, out DateTime maximumDataSampleTime)
    {
        var uniqueDataSamples = new Dictionary<DateTime, DataSample<TValue>>(dataSamples.Forecast.DataSamples.Count);

        // Starting from the opposite extremes means the first sample always sets both bounds.
        minimumDataSampleTime = DateTimeHelper.UtcMaxValueInSeconds;
        maximumDataSampleTime = DateTimeHelper.UtcMinValueInSeconds;

        foreach (var dataSample in dataSamples.Forecast.DataSamples)
        {
            if (!uniqueDataSamples.TryAdd(dataSample.Time, dataSample))
            {
                // duplicate data sample, keep the latest
                if (uniqueDataSamples[dataSample.Time].UpdatedTime < dataSample.UpdatedTime)
                {
                    uniqueDataSamples[dataSample.Time] = dataSample;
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

        return uniqueDataSamples;
    }

    /// <summary>
    /// Store a given block of data samples for a time series into the PostgreSQL database.
    /// </summary>
    private async Task<List<DataSample<TValue>>> SaveEachDataSampleAsync(NpgsqlConnection connection,
        TimeSeriesInstance timeSeriesInstance,
        ForecastDataSamples<TValue> dataSamplesBlock,
        JsonSerializerOptions jsonSerializerOptions,
        bool disableTimeSeriesDataSampleChangesetOnSave,
        CancellationToken cancellationToken)
    {
        // Each sample costs one database round trip; the returned list holds what the function
        // reported as saved.
        var dataSamples = new List<DataSample<TValue>>();

        foreach (var dataSample in dataSamplesBlock.DataSamples)
        {
            // Samples without tags store null rather than an empty JSON array.
            string? tags = null;
            if (dataSample.Tags.Count > 0)
            {
                tags = JsonSerializer.Serialize(dataSample.Tags, jsonSerializerOptions);
            }

            var dataSampleModel = new PostgreSqlTimeSeriesForecastDataSampleBinary
            {
                Time = dataSample.Time,
                UpdatedTime = dataSample.UpdatedTime,
                Status = dataSample.Status.Priority,
                IsIgnored = dataSample.IsIgnored,
                IsValid = dataSample.IsValid,
                Quality = (byte)dataSample.Quality,
                Tags = tags
            };

            // A missing sample stores the default byte array value, which the read-back below
            // treats as a missing sample when it comes back null.
            if (dataSample.IsMissing)
            {
                dataSampleModel.Value = default;
            }
            else
            {
                // The converter must produce a byte array; any other type makes this cast throw an
                // InvalidCastException.
                dataSampleModel.Value = (byte[])this.valueConverter.ConvertTo(dataSample.Value)!;
            }

            var param = new DynamicParameters();
            param.Add("instanceId", timeSeriesInstance.Id);
            param.Add("dataSamples", dataSampleModel, DbType.Object);
            param.Add("forecastTime", dataSamplesBlock.Forecast.Time);
            param.Add("doNotReturnSavedSamples", disableTimeSeriesDataSampleChangesetOnSave);

            // The argument order must match the database function signature: instance, forecast
            // time, return flag, then the sample.
            var sql = "SELECT * FROM add_forecast_data_sample_binary(@instanceId, @forecastTime, @doNotReturnSavedSamples, @dataSamples)";

            var command = new CommandDefinition(
                commandText: sql,
                parameters: param,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            // QuerySingleAsync throws unless the function yields exactly one row, so it must
            // return one row per call.
            var result = await connection.QuerySingleAsync<ForecastDataSamplePersistenceDto<byte[]>>(command);

            // A null value from the database rebuilds the sample as missing, with the returned
            // times marked as UTC.
            if (result.Value == null)
            {
                var dataSampleSaved = DataSampleBuilder<TValue>.CreateMissing(DateTime.SpecifyKind(result.Inserted_Time, DateTimeKind.Utc))
                    .WithUpdatedTime(DateTime.SpecifyKind(result.Updated_Time, DateTimeKind.Utc))
                    .WithStatus(DataSampleStatus.FromPriority((byte)result.Status))
                    .WithIgnoredState(result.Is_Ignored)
                    .WithValidity(result.Is_Valid)
                    .WithQuality((DataSampleQuality)result.Quality);

                AddTags(result, dataSampleSaved);

                dataSamples.Add(dataSampleSaved);
            }
            else if (result.Value is not null)
            {
                // Non-null values are converted back from bytes into TValue before building the
                // saved sample.
                var convertedValue = valueConverter.ConvertFrom(result.Value);
                var dataSampleSaved = new DataSampleBuilder<TValue>(DateTime.SpecifyKind(result.Inserted_Time, DateTimeKind.Utc), convertedValue)
                    .WithUpdatedTime(DateTime.SpecifyKind(result.Updated_Time, DateTimeKind.Utc))
                    .WithStatus(DataSampleStatus.FromPriority((byte)result.Status))
                    .WithIgnoredState(result.Is_Ignored)
                    .WithValidity(result.Is_Valid)
                    .WithQuality((DataSampleQuality)result.Quality);

                AddTags(result, dataSampleSaved);

                dataSamples.Add(dataSampleSaved);
            }
        }

        return dataSamples;
    }

    /// <summary>
    /// Parses the stored JSON tag list and copies each entry onto the builder, adding name and
    /// value when a value exists and only the name otherwise. Nothing is added when the stored tags
    /// are null.
    /// </summary>
    private static void AddTags(ForecastDataSamplePersistenceDto<byte[]> result, DataSampleBuilder<TValue> dataSampleSaved)
    {
        if (result.Tags != null)
        {
            var tagsEntries = JsonSerializer.Deserialize<List<Scalar.Observed.TagPersistenceDto>>(result.Tags);
            foreach (var tag in tagsEntries!)
            {
                if(tag.Value != null)
                {
                    dataSampleSaved.Tags.Add(tag.Name, tag.Value);
                }
                else
                {
                    dataSampleSaved.Tags.Add(tag.Name);
                }
            }
        }
    }
}
