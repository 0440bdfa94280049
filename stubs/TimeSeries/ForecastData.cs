// Stand-in for the core time-series package (RallavikSystems.Em2s), which can't be had: only the
// members that this library calls, written from its callers. See README.md.
namespace RallavikSystems.Em2s.TimeSeries.ForecastData;

/// <summary>
/// A forecast, named by the time it was issued.
/// </summary>
public sealed record Forecast(DateTime Time);

public sealed class ForecastDataSamples<T>(Forecast forecast, IEnumerable<DataSample<T>> dataSamples)
{
    public Forecast Forecast { get; } = forecast;
    public IReadOnlyList<DataSample<T>> DataSamples { get; } = dataSamples.ToList();
}

/// <summary>
/// The samples of one forecast of a time series; <see cref="Forecast"/> is null when none were found.
/// </summary>
public sealed record TimeSeriesForecastDataSamples<T>(ITimeSeries<T> TimeSeries, ForecastDataSamples<T>? Forecast);

public sealed record TimeSeriesForecasts(ITimeSeries TimeSeries, IReadOnlyList<Forecast> Forecasts);

public sealed record SavedTimeSeriesForecastDataSamples<T>(ITimeSeries<T> TimeSeries, Forecast Forecast, IReadOnlyList<SavedDataSample<T>> DataSamples);

public sealed record SavedForecastDataSamplesResult<T>(IReadOnlyList<SavedTimeSeriesForecastDataSamples<T>> TimeSeries);

/// <summary>
/// The samples of the forecast issued at <see cref="Time"/>, within the interval of <see cref="DataSamplesQuery"/>.
/// </summary>
public sealed record TimeSeriesForecastDataIntervalQuery(DateTime Time, IntervalTimeSeriesQuery DataSamplesQuery);

/// <summary>
/// The forecasts issued within the interval, and the latest one before its start.
/// </summary>
public sealed record ForecastIntervalQuery(DateTime StartTime, DateTime EndTime);

public sealed class TimeSeriesForecastDataSamplesStatusRecordsDeletionCriteria
{
}

public interface ITimeSeriesForecastDataRepository<T> : IDisposable
{
    Task<SavedForecastDataSamplesResult<T>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<TimeSeriesForecastDataSamples<T>> timeSeriesForecastDataSamples, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TimeSeriesForecastDataSamples<T>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<T>> timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries> timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default);

    Task DeleteForecastDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer, TimeSeriesForecastDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, CancellationToken cancellationToken = default);
}
