/*
 * Checks forecast samples for double and string series through host.DoubleForecasts and
 * host.BinaryForecasts. Issued wraps samples in a forecast identified by its time, and Query reads
 * one forecast within an interval with tags included. The tests show that samples are stored and
 * read per forecast time, and that the status rule applies within a forecast while a Host with the
 * changeset disabled reports the requested sample as saved. They also show string values,
 * including a missing one, going through the converter, and which forecasts GetForecastsAsync
 * lists around an interval.
 */
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.ForecastData;
using static Lordetro.Em2s.TimeSeries.PostgreSql.Tests.Host;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

[Collection(nameof(DatabaseCollection))]
public class ForecastTests(DatabaseFixture database)
{
    /// <summary>
    /// All samples of one call share the same Forecast, built from forecastTime alone.
    /// </summary>
    private static TimeSeriesForecastDataSamples<T> Issued<T>(Series<T> series, DateTime forecastTime, params DataSample<T>[] samples)
        => new(series, new ForecastDataSamples<T>(new Forecast(forecastTime), samples));

    /// <summary>
    /// The forecast time selects which forecast is read, and the interval limits its samples.
    /// </summary>
    private static TimeSeriesForecastDataIntervalQuery Query(DateTime forecastTime, DateTime start, DateTime end)
        => new(forecastTime, new IntervalTimeSeriesQuery(start, end) { IncludeTags = true });

    [Fact]
    public async Task DoubleForecastSamplesAreSavedUnderTheirForecastAndReadWithinAnInterval()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        var tagged = DataSample.Create(At(8), 8.0).WithUpdatedTime(At(6));
        tagged.Tags.Add("model", "v2");

        var result = await host.DoubleForecasts.SaveDataSamplesAsync(container,
            [Issued(series, At(6), DataSample.Create(At(7), 7.0).WithUpdatedTime(At(6)), tagged, DataSample.Create(At(9), 9.0).WithUpdatedTime(At(6)))]);
        // A forecast issued at At(5) with a sample at At(7) must not show up in reads of the At(6)
        // forecast.
        await host.DoubleForecasts.SaveDataSamplesAsync(container, [Issued(series, At(5), DataSample.Create(At(7), 70.0))]);

        var saved = Assert.Single(result.TimeSeries);
        Assert.Equal(At(6), saved.Forecast.Time);
        Assert.Equal([7.0, 8.0, 9.0], saved.DataSamples.Select(pair => pair.Saved.Value));
        // The interval starts at At(7, 30), so the At(7) sample is left out, while the At(9) end
        // is included.
        var read = (await host.DoubleForecasts.GetDataSamplesAsync(container, [series], Query(At(6), At(7, 30), At(9)))).Single().Forecast!;
        Assert.Equal(At(6), read.Forecast.Time);
        Assert.Equal([8.0, 9.0], read.DataSamples.Select(sample => sample.Value));
        Assert.Equal(new DataSampleTag("model", "v2"), Assert.Single(read.DataSamples[0].Tags));
        // With no samples inside the interval, Forecast is null rather than an empty forecast.
        Assert.Null((await host.DoubleForecasts.GetDataSamplesAsync(container, [series], Query(At(6), At(10), At(12)))).Single().Forecast);
    }

    [Fact]
    public async Task ASavedForecastSampleFollowsTheStatusRuleAndIsReportedAsSentWhenTheChangesetIsDisabled()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        await host.DoubleForecasts.SaveDataSamplesAsync(container,
            [Issued(series, At(6), DataSample.Create(At(7), 1.0).WithStatus(DataSampleStatus.Validated).WithUpdatedTime(At(6)))]);

        // A measured sample for the same forecast and time as a stored validated one; kept reports
        // the stored 1.0 with Validated status.
        var kept = await host.DoubleForecasts.SaveDataSamplesAsync(container,
            [Issued(series, At(6), DataSample.Create(At(7), 2.0).WithUpdatedTime(At(6, 30)))]);
        // With the changeset disabled the result echoes the sent 3.0 Measured, yet the read below
        // still returns 1.0, so the stored value did not change.
        var asSent = await new Host(database, disableChangesetOnSave: true).DoubleForecasts.SaveDataSamplesAsync(container,
            [Issued(series, At(6), DataSample.Create(At(7), 3.0).WithUpdatedTime(At(6, 40)))]);

        Assert.Equal((1.0, DataSampleStatus.Validated), (kept.TimeSeries[0].DataSamples[0].Saved.Value, kept.TimeSeries[0].DataSamples[0].Saved.Status));
        Assert.Equal((3.0, DataSampleStatus.Measured), (asSent.TimeSeries[0].DataSamples[0].Saved.Value, asSent.TimeSeries[0].DataSamples[0].Saved.Status));
        var read = (await host.DoubleForecasts.GetDataSamplesAsync(container, [series], Query(At(6), At(0), At(23)))).Single().Forecast!;
        Assert.Equal(1.0, Assert.Single(read.DataSamples).Value);
        // Only the At(6) forecast exists for this series.
        Assert.Equal([At(6)], Assert.Single(await host.DoubleForecasts.GetForecastsAsync(container, [series], new ForecastIntervalQuery(At(0), At(23)))).Forecasts.Select(f => f.Time));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task BinaryForecastSamplesAreSavedThroughTheConverterAndReadBack(bool disableChangesetOnSave)
    {
        var host = new Host(database, disableChangesetOnSave);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();

        var result = await host.BinaryForecasts.SaveDataSamplesAsync(container,
            [Issued(series, At(6), DataSample.Create(At(7), "seven").WithUpdatedTime(At(6)), DataSample<string>.CreateMissing(At(8), At(6)))]);

        Assert.Equal(["seven", null], result.TimeSeries[0].DataSamples.Select(pair => pair.Saved.Value));
        var read = (await host.BinaryForecasts.GetDataSamplesAsync(container, [series], Query(At(6), At(0), At(23)))).Single().Forecast!;
        Assert.Equal(["seven", null], read.DataSamples.Select(sample => sample.Value));
        Assert.True(read.DataSamples[1].IsMissing);
    }

    [Fact]
    public async Task GetForecastsAsyncListsPerSeriesTheForecastsWithinTheIntervalAndTheLatestBeforeIt()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();
        var without = Series<string>.New();
        // Four forecasts at At(1), At(3), At(5) and At(7), each with one sample an hour later.
        foreach (var hour in new[] { 1, 3, 5, 7 })
        {
            await host.BinaryForecasts.SaveDataSamplesAsync(container, [Issued(series, At(hour), DataSample.Create(At(hour + 1), "x"))]);
        }

        // For the interval At(4) to At(6), At(5) falls inside and At(3) is the latest before it,
        // while At(1) and At(7) are left out.
        var forecasts = await host.BinaryForecasts.GetForecastsAsync(container, [series, without], new ForecastIntervalQuery(At(4), At(6)));

        Assert.Equal([At(3), At(5)], forecasts.Single(f => series.Equals(f.TimeSeries)).Forecasts.Select(f => f.Time));
        // A series with no forecasts still gets an entry, with an empty list.
        Assert.Empty(forecasts.Single(f => without.Equals(f.TimeSeries)).Forecasts);
        // When the interval starts exactly at At(3), that forecast is inside and no earlier one is
        // added, so At(1) stays out.
        Assert.Equal([At(3), At(5)], Assert.Single(await host.BinaryForecasts.GetForecastsAsync(container, [series], new ForecastIntervalQuery(At(3), At(6)))).Forecasts.Select(f => f.Time));
    }
}
