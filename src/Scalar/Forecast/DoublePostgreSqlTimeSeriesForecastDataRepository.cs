/*
 * Saves and reads forecast data samples of type double in PostgreSQL. For a save, each time
 * series' forecast is resolved to its stored instance. Its samples are reduced to one per time,
 * split into blocks and written one by one through a database function inside a single transaction
 * per series. The rows the function returns are then paired with the input samples. Reads resolve
 * each series to its instance and then query either the samples in an interval or the forecast
 * times, grouping the rows back onto the requested series.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using Npgsql;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.ForecastData;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using System.Data;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Forecast;

/// <summary>
/// Keeps no state of its own besides the injected services; every public method opens its own
/// connection from the shared data source and disposes it before returning.
/// </summary>
public class DoublePostgreSqlTimeSeriesForecastDataRepository : ITimeSeriesForecastDataRepository<double>
{
    /// <summary>
    /// Instance kind passed to the instance repository so each time series resolves to the instance
    /// that holds its double-valued forecasts.
    /// </summary>
    private const string TimeSeriesForecastDouble = "TimeSeriesForecastDouble";
    /// <summary>
    /// Schema-qualified and quoted table names, with the aliases that the query builder uses when
    /// it joins samples to forecasts.
    /// </summary>
    private const string TableForecastName = "em2s.\"TimeSeriesForecastDouble\"";
    private const string TableForecastAlias = "tsfd";
    private const string TableForecastSampleName = "em2s.\"TimeSeriesForecastDataSampleDouble\"";
    private const string TableForecastSampleAlias = "tsfdsd";

    private readonly ITimeSeriesInstanceRepository instanceRepository;
    private readonly IFeatureManager featureManager;
    private readonly NpgsqlDataSource dataSource;
    private readonly ILogger<DoublePostgreSqlTimeSeriesForecastDataRepository> logger;
    private readonly IOptions<TimeSeriesRepositoryOptions> repositoryOptions;
    private readonly IValueReader<double> valueReader;

    public DoublePostgreSqlTimeSeriesForecastDataRepository(IOptions<TimeSeriesRepositoryOptions> repositoryOptions,
                                                            ILogger<DoublePostgreSqlTimeSeriesForecastDataRepository> logger,
                                                            IFeatureManager featureManager,
                                                            Em2sNpgsqlDataSourceProvider provider,
                                                            ITimeSeriesInstanceRepository instanceRepository,
                                                            IValueReader<double> valueReader)
    {
        ValidationHelper.IsNotNull(repositoryOptions, nameof(repositoryOptions));

        this.repositoryOptions = repositoryOptions;
        this.logger = logger;
        this.featureManager = featureManager;
        // The data source is fetched once here, and every method opens its connections from it.
        this.dataSource = provider.GetDataSource();
        this.instanceRepository = instanceRepository;
        this.valueReader = valueReader;
    }

    /// <inheritdoc/>
    public async Task<SavedForecastDataSamplesResult<double>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer,
                                                                                   IReadOnlyList<TimeSeriesForecastDataSamples<double>> timeSeriesForecastDataSamples,
                                                                                   CancellationToken cancellationToken = default)
    {
        var savedTimeSeriesForecastDataSamples = new List<SavedTimeSeriesForecastDataSamples<double>>(timeSeriesForecastDataSamples.Count);
        // Read once per call and handed to the database function as its doNotReturnSavedSamples
        // argument for every sample in the call.
        var disableTimeSeriesDataSampleChangesetOnSave = await featureManager.IsEnabledAsync("DisableTimeSeriesDataSampleChangesetOnSave");

        // We need to ignore null values in the tags because otherwise,
        // the sample tags are saved with unnecessary null values
        var options = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        foreach (var dataSamples in timeSeriesForecastDataSamples)
        {
            // A forecast with no samples triggers no instance lookup and no connection; its result
            // carries an empty sample array.
            if (dataSamples.Forecast.DataSamples.Count > 0)
            {
                var timeSeriesInstance = await instanceRepository.GetAsync(dataContainer, dataSamples.TimeSeries.Id, TimeSeriesForecastDouble, cancellationToken).ConfigureAwait(false);
                // Collapses samples sharing a time to the one with the latest UpdatedTime, for
                // example two samples at 10:00 updated at 09:00 and 09:30 become the 09:30 one.
                var uniqueDataSamplesByUpdatedTime = UniqueDataSamplesByUpdatedTime(dataSamples, out var minimumDataSampleTime, out var maximumDataSampleTime);
                
                // Keyed by the time of each sample the database returns; a second returned sample
                // with the same time makes Add throw, which lands in the catch and rolls the
                // series back.
                var finalForecastDataSamples = new Dictionary<DateTime, DataSample<double>>(uniqueDataSamplesByUpdatedTime.Count);

                // One connection per time series, disposed when this branch ends.
                await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);
                
                // One transaction per time series: a failure rolls back only this series, while
                // series saved earlier in the loop stay committed.
                await using (var transaction = await connection.BeginTransactionAsync(cancellationToken))
                {
                    try
                    {
                        // Blocks only bound how many samples go to each save call; all blocks
                        // share the transaction, so the series is still saved all or nothing.
                        foreach (var dataSamplesBlock in uniqueDataSamplesByUpdatedTime.Values.Split(repositoryOptions.Value.BlockSizeDataSamplesSaving))
                        {

                            // Each block is rewrapped with the same forecast so every sample is
                            // written under that forecast's time.
                            var dataSamplesBlockForecast = new ForecastDataSamples<double>(dataSamples.Forecast.Forecast, dataSamplesBlock);

                            foreach (var savedDataSample in await SaveEachDataSampleAsync(connection, timeSeriesInstance, dataSamplesBlockForecast, options, disableTimeSeriesDataSampleChangesetOnSave, cancellationToken))
                            {
                                finalForecastDataSamples.Add(savedDataSample.Time, savedDataSample);
                            }
                        }

                        // Committed only after every block has been written.
                        await transaction.CommitAsync(cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        logger.LogInformation(ex, "The data has not been saved");
                        // After the rollback the exception is rethrown, so later time series are
                        // not processed and no result is returned.
                        await transaction.RollbackAsync(cancellationToken);
                        throw;
                    }
                }

                // The final result is built up from the unique data samples + any accepted saved data samples
                var savedDataSamples = new List<SavedDataSample<double>>(uniqueDataSamplesByUpdatedTime.Count);
                // Walks the deduplicated input, not the database output, so the result has exactly
                // one entry per unique input time.
                foreach (var uniqueDataSampleByUpdatedTime in uniqueDataSamplesByUpdatedTime.Values)
                {
                    // When the database returned a sample for this time it is reported as the
                    // accepted value; otherwise the input sample is paired with itself.
                    if (finalForecastDataSamples.TryGetValue(uniqueDataSampleByUpdatedTime.Time, out var acceptedDataSample))
                    {
                        savedDataSamples.Add(new SavedDataSample<double>(uniqueDataSampleByUpdatedTime, acceptedDataSample));
                    }
                    else
                    {
                        savedDataSamples.Add(new SavedDataSample<double>(uniqueDataSampleByUpdatedTime, uniqueDataSampleByUpdatedTime));
                    }
                }

                savedTimeSeriesForecastDataSamples.Add(new SavedTimeSeriesForecastDataSamples<double>(dataSamples.TimeSeries, dataSamples.Forecast.Forecast, savedDataSamples));
            }
            else
            {
                savedTimeSeriesForecastDataSamples.Add(new SavedTimeSeriesForecastDataSamples<double>(dataSamples.TimeSeries, dataSamples.Forecast.Forecast, Array.Empty<SavedDataSample<double>>()));
            }
        }

        return new SavedForecastDataSamplesResult<double>(savedTimeSeriesForecastDataSamples);
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<TimeSeriesForecastDataSamples<double>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer,
                                                                                                IReadOnlyList<ITimeSeries<double>> timeSeries,
                                                                                                TimeSeriesForecastDataIntervalQuery query,
                                                                                                CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        // Results are filled by index, so entry i always belongs to timeSeries[i].
        var results = new TimeSeriesForecastDataSamples<double>[timeSeries.Count];
        // The interval SQL depends only on the query, so it is built once and reused for every
        // series.
        var sqlQueryGetIntervalQuery = PostgreSqlQueryBuilder.GetIntervalForecast(TableForecastSampleName, TableForecastSampleAlias, TableForecastName, TableForecastAlias, query.DataSamplesQuery);

        // A single connection serves all series, which are read one after another.
        await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);

        for (var i = 0; i < timeSeries.Count; i++)
        {
            var timeSeriesInstance = await instanceRepository.GetAsync(dataContainer, timeSeries[i].Id, TimeSeriesForecastDouble, cancellationToken);

            var forecasts = await PostgreSql.PostgreSqlDataSampleAccessor<double>.GetForecastDataSamplesAsync(connection, query, timeSeriesInstance, sqlQueryGetIntervalQuery, valueReader, cancellationToken);


            results[i] = new TimeSeriesForecastDataSamples<double>(timeSeries[i], forecasts);
        }

        return results;
    }

    public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries> timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        // Maps instance ids back to the requested series; Add throws if two entries resolve to the
        // same instance id, as happens when a series is passed twice.
        var timeSeriesInstanceIdToTimeSeriesMap = new Dictionary<int, ITimeSeries>(timeSeries.Count);
        foreach (var ts in timeSeries)
        {
            var tsInst = await instanceRepository.GetAsync(dataContainer, ts.Id, TimeSeriesForecastDouble, cancellationToken);
            timeSeriesInstanceIdToTimeSeriesMap.Add(tsInst.Id, ts);
        }

        var sql = PostgreSqlQueryBuilder.GetSelectForecastTimeQuery(TableForecastName);

        await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);

        var parameters = new DynamicParameters();
        // All instance ids go in one array parameter, so a single query covers every requested
        // series.
        parameters.Add("instanceIds", timeSeriesInstanceIdToTimeSeriesMap.Keys.ToArray());
        parameters.Add("queryStartTime", query.StartTime);
        parameters.Add("queryEndTime", query.EndTime);

        var commandDefinition = new CommandDefinition(sql, parameters, cancellationToken: cancellationToken, flags: CommandFlags.Buffered);

        var forecastDtos = await connection.QueryAsync<TimeSeriesForecastPersistenceDto>(commandDefinition);
        // Every requested series gets an entry up front, so a series without forecasts in the
        // interval still appears with an empty list.
        var result = timeSeries.ToDictionary(ts => ts, _ => new List<RallavikSystems.Em2s.TimeSeries.ForecastData.Forecast>());
        foreach (var g in forecastDtos.GroupBy(f => f.Instance_Id))
        {
            // Rows are grouped by instance id and mapped back to the series that owns that
            // instance.
            var timeSeriesForecast = timeSeriesInstanceIdToTimeSeriesMap[g.Key];
            // Times read from the database are marked as UTC and rounded to whole seconds before
            // they become forecasts.
            var forecasts = g.Select(f => new RallavikSystems.Em2s.TimeSeries.ForecastData.Forecast(DateTimeHelper.RoundToSeconds(DateTime.SpecifyKind(f.Time, DateTimeKind.Utc)))).ToList();

            result[timeSeriesForecast].AddRange(forecasts);
        }

        // Output order follows the dictionary's enumeration of the requested series.
        return result.Select(kvp => new TimeSeriesForecasts(kvp.Key, kvp.Value)).ToList();

    }

    /// <inheritdoc/>
    /// <exception cref="NotImplementedException"></exception>
    public Task DeleteForecastDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer,
                                                            TimeSeriesForecastDataSamplesStatusRecordsDeletionCriteria criteria,
                                                            TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
                                                            CancellationToken cancellationToken = default)
        => throw new NotImplementedException("To be implemented");

    /// <inheritdoc/>
    public void Dispose()
    {
    }

    /// <summary>
    /// Writes each sample of a block in its own database round trip and returns the samples the
    /// function reports back, in input order.
    /// </summary>
    private static async Task<List<DataSample<double>>> SaveEachDataSampleAsync(
        NpgsqlConnection connection,
        TimeSeriesInstance timeSeriesInstance,
        ForecastDataSamples<double> dataSamplesBlock,
        JsonSerializerOptions jsonSerializerOptions,
        bool disableTimeSeriesDataSampleChangesetOnSave,
        CancellationToken cancellationToken)
    {
        var results = new List<DataSample<double>>();

        foreach (var dataSample in dataSamplesBlock.DataSamples)
        {
            string? tags = null;
            // Tags are only serialized when present, so a sample without tags stores null rather
            // than an empty JSON object.
            if (dataSample.Tags.Count > 0)
            {
                tags = JsonSerializer.Serialize(dataSample.Tags, jsonSerializerOptions);
            }

            var dto = new PostgreSqlTimeSeriesForecastDataSampleDouble()
            {
                Time = dataSample.Time,
                UpdatedTime = dataSample.UpdatedTime,
                Status = dataSample.Status.Priority,
                IsIgnored = dataSample.IsIgnored,
                IsValid = dataSample.IsValid
            };
            // The quality is stored as its numeric value cut to a byte; values outside 0 to 255 lose
            // their high bits.
            dto.Quality = (byte)dataSample.Quality;
            dto.Tags = tags;

            // Missing samples are stored with a null value instead of whatever Value holds.
            if (dataSample.IsMissing)
            {
                dto.Value = null;
            }
            else
            {
                dto.Value = dataSample.Value;
            }

            var parameters = new DynamicParameters();
            parameters.Add("instanceId", timeSeriesInstance.Id);
            // The whole sample goes to the database function as a single object parameter.
            parameters.Add("dataSamples", dto, DbType.Object);
            parameters.Add("forecastTime", dataSamplesBlock.Forecast.Time);
            // Carries the feature flag read at the start of the save.
            parameters.Add("doNotReturnSavedSamples", disableTimeSeriesDataSampleChangesetOnSave);

            const string sqlAddSampleString = "SELECT * FROM add_forecast_data_sample_double(@instanceId, @forecastTime, @doNotReturnSavedSamples, @dataSamples)";

            var commandDefinition = new CommandDefinition(sqlAddSampleString, parameters, cancellationToken: cancellationToken, flags: CommandFlags.Buffered);
            // The function must return exactly one row per call; QuerySingleAsync throws on zero
            // or several rows, which aborts the save of the whole series.
            var savedDataSampleDto = await connection.QuerySingleAsync<ForecastDataSamplePersistenceDto<double>>(commandDefinition);
            results.Add(savedDataSampleDto.ConvertToDataSampleFromSave());
        }

        return results;
    }

    /// <summary>
    /// Builds the time-keyed set of samples to save and reports the earliest and latest sample
    /// times among them.
    /// </summary>
    private static Dictionary<DateTime, DataSample<double>> UniqueDataSamplesByUpdatedTime(TimeSeriesForecastDataSamples<double> dataSamples, out DateTime minimumDataSampleTime, out DateTime maximumDataSampleTime)
    {
        var results = new Dictionary<DateTime, DataSample<double>>(dataSamples.Forecast.DataSamples.Count);
        // Starting from the extreme values means the first sample sets both bounds.
        minimumDataSampleTime = DateTimeHelper.UtcMaxValueInSeconds;
        maximumDataSampleTime = DateTimeHelper.UtcMinValueInSeconds;

        foreach (var dataSample in dataSamples.Forecast.DataSamples)
        {
            // TryAdd fails only on a repeated time; a later sample replaces the kept one only if
            // its UpdatedTime is strictly later, so on a tie the first sample stays.
            if (!results.TryAdd(dataSample.Time, dataSample))
            {
                if (results[dataSample.Time].UpdatedTime < dataSample.UpdatedTime)
                {
                    results[dataSample.Time] = dataSample;
                }
            }
            else
            {
                // Bounds are only checked on the first occurrence of a time, since a replacement
                // has the same time and cannot move them.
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

        return results;
    }
}
