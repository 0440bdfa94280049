/*
 * These tests run the string-valued binary repository of `Host` against a database shared through
 * the collection fixture, covering save, instant and interval reads, snapshot reads, interval
 * deletion and status-record deletion. Every test builds its own `Host`, a new container and a new
 * series, so tests that share the database never read each other's rows. Data is seeded through
 * `SaveDataSamplesAsync` and then checked through the same repository's read and property methods.
 * The assertions show that a sample stores one record per status and exposes the record with the
 * highest status.
 */
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using RallavikSystems.Em2s.TimeSeries;
using static Lordetro.Em2s.TimeSeries.PostgreSql.Tests.Host;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

[Collection(nameof(DatabaseCollection))]
public class BinarySampleTests(DatabaseFixture database)
{
    /// <summary>
    /// The status and updated time are chained onto the same builder, which is itself the sample
    /// that gets saved.
    /// </summary>
    private static DataSampleBuilder<string> Sample(DateTime time, string value, DataSampleStatus status, DateTime updated)
        => DataSample.Create(time, value).WithStatus(status).WithUpdatedTime(updated);

    /// <summary>
    /// When no query is given, the read covers the span from `At(0)` to `At(23)`. Only one series
    /// is requested, so `Single` picks out its samples.
    /// </summary>
    private static async Task<IReadOnlyList<DataSample<string>>> ReadAsync(Host host, TimeSeriesDataContainer container, Series<string> series, IntervalTimeSeriesQuery? query = null)
        => (await host.Binaries.GetDataSamplesAsync(container, [series], query ?? new IntervalTimeSeriesQuery(At(0), At(23)))).Single().DataSamples;

    [Fact]
    public async Task SaveDataSamplesAsyncPairsEachSampleWithWhatWasKeptThroughTheConverter()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();
        var validated = Sample(At(10), "validated", DataSampleStatus.Validated, At(9));
        validated.Tags.Add("checked");
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series, [validated])]);

        // The second save sends a lower status (Measured) for the same time, with a later updated
        // time than the Validated sample already stored.
        var result = await host.Binaries.SaveDataSamplesAsync(container,
            [new TimeSeriesDataSamples<string>(series, [Sample(At(10), "measured", DataSampleStatus.Measured, At(9, 30))])]);

        // `Saved` is what the store holds after merging, not the request. The value, status,
        // updated time and tag therefore all remain those of the earlier Validated sample.
        var saved = Assert.Single(Assert.Single(result.TimeSeries).DataSamples).Saved;
        Assert.Equal(("validated", DataSampleStatus.Validated, At(9)), (saved.Value, saved.Status, saved.UpdatedTime));
        Assert.Equal(new DataSampleTag("checked", null), Assert.Single(saved.Tags));
        // The Measured value is still kept, as its own record beside the Validated one.
        Assert.Equal("measured", saved.RecordByStatus[DataSampleStatus.Measured].Value);
        Assert.Equal("validated", saved.RecordByStatus[DataSampleStatus.Validated].Value);
    }

    [Fact]
    public async Task WithTheChangesetDisabledEachSampleIsReportedAsSentAndStillStored()
    {
        var host = new Host(database, disableChangesetOnSave: true);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();
        var sample = Sample(At(10), "sent", DataSampleStatus.Measured, At(9));

        var result = await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series, [sample])]);

        // With the changeset disabled, the result hands back the same object that was sent, not a
        // read-back. The read on the next line confirms the sample was still written.
        Assert.Same(sample, Assert.Single(Assert.Single(result.TimeSeries).DataSamples).Saved);
        Assert.Equal("sent", Assert.Single(await ReadAsync(host, container, series)).Value);
    }

    [Fact]
    public async Task GetDataSamplesAsyncReadsInstantsAndIntervalsWithTagsAndRecordsByStatus()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();
        var tagged = Sample(At(2), "two", DataSampleStatus.Measured, At(0));
        tagged.Tags.Add("origin", "import");
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series,
            [Sample(At(1), "one", DataSampleStatus.Measured, At(0)), tagged, DataSample<string>.CreateMissing(At(3), At(0))])]);
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series,
            [Sample(At(2), "TWO", DataSampleStatus.Validated, At(1))])]);

        // With `afterTime` false and a count of 2, the query walks back from `At(3)`. It yields
        // `At(3)` first and then `At(2)`, and the missing sample is included.
        var instant = (await host.Binaries.GetDataSamplesAsync(container, [series], new InstantTimeSeriesQuery(At(3), false, 2))).Single().DataSamples;
        // Both bounds are inclusive, so this interval reads the samples at `At(2)` and `At(3)`.
        var interval = await ReadAsync(host, container, series, new IntervalTimeSeriesQuery(At(2), At(3)) { IncludeTags = true, IncludeRecordByStatus = true });

        Assert.Equal([At(3), At(2)], instant.Select(sample => sample.Time));
        Assert.True(instant[0].IsMissing);
        // At `At(2)` the Validated "TWO" is read in place of the Measured "two". The missing
        // sample at `At(3)` reads as null, the default value for a string.
        Assert.Equal(["TWO", null], interval.Select(sample => sample.Value));
        // The tag stays with the Measured record, because it was only set on the Measured sample.
        Assert.Equal(new DataSampleTag("origin", "import"), Assert.Single(interval[0].RecordByStatus[DataSampleStatus.Measured].Tags));
        Assert.Equal("two", interval[0].RecordByStatus[DataSampleStatus.Measured].Value);
        // There are two records, one for Measured and one for Validated.
        Assert.Equal(2, interval[0].RecordByStatus.Count);
    }

    [Fact]
    public async Task ASnapshotReadGoesThroughTheBinaryHistory()
    {
        // The historization option row is committed before the `Host` below is built and before
        // any save. Both saves therefore run with binary history already enabled.
        await using (var context = new PostgreSqlTimeSeriesContext(new Host(database).ContextOptions))
        {
            context.DataSampleHistorizationOptions.Add(new PostgreSqlDataSampleHistorizationOption { EnableForObservedBinaryData = true });
            await context.SaveChangesAsync();
        }
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series, [Sample(At(10), "first", DataSampleStatus.Measured, At(9))])]);
        // Both saves target `At(10)`. They differ only in value and in updated time (`At(9)` for
        // "first", `At(11)` for "second").
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series, [Sample(At(10), "second", DataSampleStatus.Measured, At(11))])]);

        // The snapshot at `At(10)` comes before the second save's updated time, so only "first" is
        // visible. The instant read with a snapshot at `At(12)` sees "second".
        var atTen = await ReadAsync(host, container, series, new IntervalTimeSeriesQuery(At(0), At(23)) { SnapshotTime = At(10) });
        var atNoon = (await host.Binaries.GetDataSamplesAsync(container, [series], new InstantTimeSeriesQuery(At(10), true, 1) { SnapshotTime = At(12) })).Single().DataSamples;

        Assert.Equal("first", Assert.Single(atTen).Value);
        Assert.Equal("second", Assert.Single(atNoon).Value);
    }

    [Fact]
    public async Task DeleteDataSamplesAsyncDeletesTheIntervalAndRefreshesTheInstanceTimes()
    {
        var host = new Host(database, blockSize: 1);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series,
            [Sample(At(1), "a", DataSampleStatus.Measured, At(0)), Sample(At(2), "b", DataSampleStatus.Measured, At(0)), Sample(At(3), "c", DataSampleStatus.Measured, At(0))])]);

        // The end of the interval is null, so it is open. The deletion removes the samples at
        // `At(2)` and `At(3)`, which accounts for the count of 2.
        var deleted = await host.Binaries.DeleteDataSamplesAsync(container,
            new TimeSeriesDataSamplesDeletionCriteria([new TimeSeriesDataSamplesDeletion(series, new DataSamplesDeletionCriteria(new IntervalTime(At(2), null)))]),
            new TimeSeriesDataSamplesDeletionOptions());

        Assert.Equal(2, Assert.Single(deleted.TimeSeries).Count);
        Assert.Equal(["a"], (await ReadAsync(host, container, series)).Select(sample => sample.Value));
        // After the deletion, the series properties report `At(1)` as the last sample time.
        Assert.Equal(At(1), (await host.Binaries.GetPropertiesAsync(container, series)).LastDataSampleTime);
    }

    [Fact]
    public async Task DeleteDataSamplesStatusRecordsAsyncFallsBackToTheRemainingRecord()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<string>.New();
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series, [Sample(At(1), "measured", DataSampleStatus.Measured, At(0))])]);
        await host.Binaries.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<string>(series, [Sample(At(1), "validated", DataSampleStatus.Validated, At(0, 30))])]);
        var progress = new List<(int, int)>();

        // This removes only the Validated record inside the single-instant interval
        // `At(1)`..`At(1)`, and gives any sample that changes the updated time `At(5)`.
        await host.Binaries.DeleteDataSamplesStatusRecordsAsync(container,
            new TimeSeriesDataSamplesStatusRecordsDeletionCriteria(
                [new TimeSeriesDataSamplesStatusRecordsDeletion(series, new DataSamplesStatusRecordsDeletionCriteria(new IntervalTime(At(1), At(1)), DataSampleStatus.Validated))],
                At(5)),
            new TimeSeriesDataSamplesStatusRecordsDeletionOptions(new DeletionProgress((done, total) => progress.Add((done, total)))));

        var remaining = Assert.Single(await ReadAsync(host, container, series));
        // The sample falls back to the remaining Measured record, and its updated time comes from
        // the criteria rather than from either save.
        Assert.Equal(("measured", DataSampleStatus.Measured, At(5)), (remaining.Value, remaining.Status, remaining.UpdatedTime));
        // Progress is reported once, as one series done out of one.
        Assert.Equal([(1, 1)], progress);
    }
}
