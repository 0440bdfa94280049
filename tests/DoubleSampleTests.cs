/*
 * Exercises saving, reading and deleting double samples through host.Doubles. Each test gets a new
 * container and series, saves samples built by Sample, then reads them back with ReadAsync or
 * checks the instance properties. The tests pin down which of several saves for the same time is
 * kept and the status rule that keeps a validated value against later measured ones while each
 * status keeps its own record. They also cover count-limited reads around an instant, the query
 * filters, snapshot reads under historization, block-wise deletion and deletion of one status
 * record.
 */
using Dapper;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using RallavikSystems.Em2s.TimeSeries;
using static Lordetro.Em2s.TimeSeries.PostgreSql.Tests.Host;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

[Collection(nameof(DatabaseCollection))]
public class DoubleSampleTests(DatabaseFixture database)
{
    /// <summary>
    /// Returns the builder so callers can still add tags or flags before it is used as a
    /// DataSample&lt;double&gt;.
    /// </summary>
    private static DataSampleBuilder<double> Sample(DateTime time, double value, DataSampleStatus status, DateTime updated)
        => DataSample.Create(time, value).WithStatus(status).WithUpdatedTime(updated);

    /// <summary>
    /// Interval from At(0) to At(23); tags and per-status records are fetched only when asked for,
    /// because only some asserts read them.
    /// </summary>
    private static IntervalTimeSeriesQuery AllDay(bool withTagsAndRecords = false)
        => new(At(0), At(23)) { IncludeTags = withTagsAndRecords, IncludeRecordByStatus = withTagsAndRecords };

    /// <summary>
    /// Reads one series and returns its samples; Single fails if the result holds any other number
    /// of series.
    /// </summary>
    private static async Task<IReadOnlyList<DataSample<double>>> ReadAsync(Host host, TimeSeriesDataContainer container, Series<double> series, IntervalTimeSeriesQuery query)
        => (await host.Doubles.GetDataSamplesAsync(container, [series], query)).Single().DataSamples;

    [Fact]
    public async Task SaveDataSamplesAsyncPairsEachSampleWithWhatWasKeptAndWidensTheInstanceTimes()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        var early = Sample(At(10), 1.5, DataSampleStatus.Measured, At(9));
        // Same time as early but a later updated time; the save keeps only this one, so three
        // requests give two saved pairs.
        var later = Sample(At(10), 2.5, DataSampleStatus.Measured, At(9, 30));
        var last = Sample(At(11), 3.5, DataSampleStatus.Validated, At(9));
        last.Tags.Add("source", "meter");

        var result = await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series, [early, later, last])]);

        var saved = Assert.Single(result.TimeSeries).DataSamples;
        Assert.Equal(2, saved.Count);
        // Each saved pair holds the very builder that was requested, so Assert.Same holds for the
        // later sample.
        Assert.Same(later, saved[0].Requested);
        Assert.Equal((2.5, At(9, 30)), (saved[0].Saved.Value, saved[0].Saved.UpdatedTime));
        Assert.Equal((3.5, DataSampleStatus.Validated), (saved[1].Saved.Value, saved[1].Saved.Status));
        Assert.Equal(new DataSampleTag("source", "meter"), Assert.Single(saved[1].Saved.Tags));
        Assert.Equal(3.5, saved[1].Saved.RecordByStatus[DataSampleStatus.Validated].Value);
        // The properties object is updated in place by the next save, as the assertion after it
        // shows without reading it again.
        var properties = await host.Doubles.GetPropertiesAsync(container, series);
        Assert.Equal((At(10), At(11)), (properties.FirstDataSampleTime, properties.LastDataSampleTime));

        // A sample at At(8) widens the first time from At(10) to At(8), while the last stays
        // At(11).
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series, [Sample(At(8), 1, DataSampleStatus.Measured, At(9))])]);
        Assert.Equal((At(8), At(11)), (properties.FirstDataSampleTime, properties.LastDataSampleTime));

        // A value of zero must not be read as missing, neither on the sample nor on its Measured
        // record.
        var zero = (await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series, [Sample(At(12), 0, DataSampleStatus.Measured, At(9))])])).TimeSeries[0].DataSamples[0].Saved;
        Assert.False(zero.IsMissing || zero.RecordByStatus[DataSampleStatus.Measured].IsMissing);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AStoredValidatedSampleIsOnlyOverwrittenByAValidatedOneWhileEachStatusKeepsItsRecord(bool disableChangesetOnSave)
    {
        // The theory runs with the changeset both on and off, and the status rule must hold either
        // way.
        var host = new Host(database, disableChangesetOnSave);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        async Task SaveAsync(DataSampleBuilder<double> sample) =>
            await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series, [sample])]);

        await SaveAsync(Sample(At(10), 1, DataSampleStatus.Measured, At(9)));
        await SaveAsync(Sample(At(10), 2, DataSampleStatus.Validated, At(9, 10)));
        // A later measured value does not replace the validated value, yet it still updates the
        // Measured record, as the three asserts below show.
        await SaveAsync(Sample(At(10), 3, DataSampleStatus.Measured, At(9, 20)));

        var stored = Assert.Single(await ReadAsync(host, container, series, AllDay(withTagsAndRecords: true)));
        Assert.Equal((2.0, DataSampleStatus.Validated), (stored.Value, stored.Status));
        Assert.Equal(2.0, stored.RecordByStatus[DataSampleStatus.Validated].Value);
        Assert.Equal(3.0, stored.RecordByStatus[DataSampleStatus.Measured].Value);

        // A newer validated value does replace the stored validated one.
        await SaveAsync(Sample(At(10), 4, DataSampleStatus.Validated, At(9, 30)));
        Assert.Equal(4.0, Assert.Single(await ReadAsync(host, container, series, AllDay())).Value);
    }

    [Fact]
    public async Task GetDataSamplesAsyncReadsACountOfSamplesBeforeOrAfterAnInstant()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series,
            Enumerable.Range(1, 5).Select(hour => (DataSample<double>)Sample(At(hour), hour, DataSampleStatus.Measured, At(0))).ToList())]);

        // Forward from At(2) with a count of 2 includes the instant itself, giving 2 and 3;
        // backward from At(4) gives 4 then 3, newest first.
        var after = (await host.Doubles.GetDataSamplesAsync(container, [series], new InstantTimeSeriesQuery(At(2), true, 2))).Single().DataSamples;
        var before = (await host.Doubles.GetDataSamplesAsync(container, [series], new InstantTimeSeriesQuery(At(4), false, 2))).Single().DataSamples;

        Assert.Equal([2.0, 3.0], after.Select(sample => sample.Value));
        Assert.Equal([4.0, 3.0], before.Select(sample => sample.Value));
        // Times read back carry DateTimeKind.Utc.
        Assert.All(after, sample => Assert.Equal(DateTimeKind.Utc, sample.Time.Kind));
    }

    [Fact]
    public async Task GetDataSamplesAsyncFiltersOnIgnoredValidMissingAndStatus()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        // One sample per flag: ignored at At(1), invalid at At(2), missing at At(3) and validated
        // at At(4).
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series,
        [
            Sample(At(1), 1, DataSampleStatus.Measured, At(0)).WithIgnoredState(true),
            Sample(At(2), 2, DataSampleStatus.Measured, At(0)).WithValidity(false),
            DataSample<double>.CreateMissing(At(3), At(0)).WithStatus(DataSampleStatus.Measured),
            Sample(At(4), 4, DataSampleStatus.Validated, At(0)),
        ])]);
        async Task<IEnumerable<DateTime>> TimesAsync(IntervalTimeSeriesQuery query) =>
            (await ReadAsync(host, container, series, query)).Select(sample => sample.Time);

        Assert.Equal([At(1)], await TimesAsync(new IntervalTimeSeriesQuery(At(0), At(23)) { IsIgnored = true }));
        // Sets is_ignored to NULL in the table for the At(4) row, so the IsIgnored = false filter
        // below must treat a null flag as not ignored.
        await using (var connection = await database.Provider.GetDataSource().OpenConnectionAsync())
        {
            // The instance id keys this series' rows in the sample table.
            var instanceId = (await host.Instances.GetAsync(container, series.Id, "TimeSeriesDataSampleDouble", default)).Id;
            await connection.ExecuteAsync("UPDATE em2s.\"TimeSeriesDataSampleDouble\" SET is_ignored = NULL WHERE instance_id = @instanceId AND time = @time", new { instanceId, time = At(4) });
        }
        Assert.Equal([At(2), At(3), At(4)], await TimesAsync(new IntervalTimeSeriesQuery(At(0), At(23)) { IsIgnored = false }));
        Assert.Equal([At(2)], await TimesAsync(new IntervalTimeSeriesQuery(At(0), At(23)) { IsValid = false }));
        Assert.Equal([At(3)], await TimesAsync(new IntervalTimeSeriesQuery(At(0), At(23)) { IsMissing = true }));
        // IsMissing = false skips only the At(3) sample built with CreateMissing.
        Assert.Equal([At(1), At(2), At(4)], await TimesAsync(new IntervalTimeSeriesQuery(At(0), At(23)) { IsMissing = false }));
        var included = new IntervalTimeSeriesQuery(At(0), At(23));
        included.Status.Includes.Add(DataSampleStatus.Validated);
        Assert.Equal([At(4)], await TimesAsync(included));
        var excluded = new IntervalTimeSeriesQuery(At(0), At(23));
        excluded.Status.Excludes.Add(DataSampleStatus.Validated);
        // Excluding Validated keeps the other three, the missing sample included, since it has
        // Measured status.
        Assert.Equal([At(1), At(2), At(3)], await TimesAsync(excluded));
        // Without filters the missing sample is third in time order and reads back with IsMissing
        // set.
        Assert.True((await ReadAsync(host, container, series, AllDay()))[2].IsMissing);
    }

    [Fact]
    public async Task ASnapshotReadReturnsTheVersionThatWasCurrentAtTheSnapshotTime()
    {
        // Adds a historization option with EnableForObservedScalarData through a context built
        // from the Host's options, before the saves below, so that several versions of a sample
        // are kept.
        await using (var context = new PostgreSqlTimeSeriesContext(new Host(database).ContextOptions))
        {
            context.DataSampleHistorizationOptions.Add(new PostgreSqlDataSampleHistorizationOption { EnableForObservedScalarData = true });
            await context.SaveChangesAsync();
        }
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series, [Sample(At(10), 1, DataSampleStatus.Measured, At(9))])]);
        // A second save at the same time with a later updated time leaves two versions: value 1
        // updated at At(9) and value 2 updated at At(11).
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series, [Sample(At(10), 2, DataSampleStatus.Measured, At(11))])]);

        double? ValueAt(IReadOnlyList<TimeSeriesDataSamples<double>> read) => read.Single().DataSamples.SingleOrDefault()?.Value;
        // SnapshotTime picks the version current at that time: At(8) is before both updates so
        // nothing is found, At(10) sees value 1, and At(12) sees value 2, also for an instant
        // query.
        Assert.Null(ValueAt(await host.Doubles.GetDataSamplesAsync(container, [series], new IntervalTimeSeriesQuery(At(0), At(23)) { SnapshotTime = At(8) })));
        Assert.Equal(1, ValueAt(await host.Doubles.GetDataSamplesAsync(container, [series], new IntervalTimeSeriesQuery(At(0), At(23)) { SnapshotTime = At(10) })));
        Assert.Equal(2, ValueAt(await host.Doubles.GetDataSamplesAsync(container, [series], new InstantTimeSeriesQuery(At(10), true, 1) { SnapshotTime = At(12) })));
    }

    [Fact]
    public async Task DeleteDataSamplesAsyncDeletesInBlocksAndRefreshesTheInstanceTimes()
    {
        // A block size of 2 splits the five matching rows into several delete blocks, yet the
        // returned count must still total 5.
        var host = new Host(database, blockSize: 2);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series,
            Enumerable.Range(1, 6).Select(hour => (DataSample<double>)Sample(At(hour), hour, DataSampleStatus.Measured, At(0))).ToList())]);

        // A null start means everything up to and including At(5), so At(1) through At(5) go and
        // only At(6) remains.
        var deleted = await host.Doubles.DeleteDataSamplesAsync(container,
            new TimeSeriesDataSamplesDeletionCriteria([new TimeSeriesDataSamplesDeletion(series, new DataSamplesDeletionCriteria(new IntervalTime(null, At(5))))]),
            new TimeSeriesDataSamplesDeletionOptions());

        Assert.Equal(5, Assert.Single(deleted.TimeSeries).Count);
        Assert.Equal([At(6)], (await ReadAsync(host, container, series, AllDay())).Select(sample => sample.Time));
        var properties = await host.Doubles.GetPropertiesAsync(container, series);
        // Both instance times move to the single remaining sample.
        Assert.Equal((At(6), At(6)), (properties.FirstDataSampleTime, properties.LastDataSampleTime));
    }

    [Fact]
    public async Task DeletingAStatusRecordFallsBackToTheBestRemainingRecordOrRemovesTheSample()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series,
            [Sample(At(1), 1, DataSampleStatus.Measured, At(0)), Sample(At(2), 2, DataSampleStatus.Validated, At(0))])]);
        // Adds a validated record at At(1) on top of the measured one, so At(1) holds two records
        // and At(2) holds only a validated one.
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series,
            [Sample(At(1), 10, DataSampleStatus.Validated, At(0, 30))])]);
        var progress = new List<(int, int)>();

        // Deletes every Validated record with At(5) as the update time: At(1) falls back to its
        // Measured value 1 and gets UpdatedTime At(5), while At(2) has no record left and is
        // removed.
        await host.Doubles.DeleteDataSamplesStatusRecordsAsync(container,
            new TimeSeriesDataSamplesStatusRecordsDeletionCriteria(
                [new TimeSeriesDataSamplesStatusRecordsDeletion(series, new DataSamplesStatusRecordsDeletionCriteria(new IntervalTime(null, null), DataSampleStatus.Validated))],
                At(5)),
            new TimeSeriesDataSamplesStatusRecordsDeletionOptions(new DeletionProgress((done, total) => progress.Add((done, total)))));

        var remaining = Assert.Single(await ReadAsync(host, container, series, AllDay(withTagsAndRecords: true)));
        Assert.Equal((At(1), 1.0, DataSampleStatus.Measured, At(5)), (remaining.Time, remaining.Value, remaining.Status, remaining.UpdatedTime));
        Assert.Equal([DataSampleStatus.Measured], remaining.RecordByStatus.Keys);
        // The progress callback was called once, with (1, 1) as its done and total values.
        Assert.Equal([(1, 1)], progress);
    }
}
