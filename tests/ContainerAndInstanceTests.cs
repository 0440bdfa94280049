/*
 * Checks the container repository and the time series instance repository against the shared
 * database. Containers are saved by name and found by name or all together; instances are created
 * on first use by GetAsync, kept in memory by the repository object, and carry first and last
 * sample times read from the sample table named by DoubleTable. Further tests show
 * RefreshCacheAsync writing times into the in-memory instance and RefreshAsync reloading them from
 * the database. They also cover properties saved by one Host being read by another, and the
 * argument checks for empty ids and null containers.
 */
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using Microsoft.Extensions.Options;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;
using static Lordetro.Em2s.TimeSeries.PostgreSql.Tests.Host;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

[Collection(nameof(DatabaseCollection))]
public class ContainerAndInstanceTests(DatabaseFixture database)
{
    /// <summary>
    /// Sample table name passed to every instance call; only double samples are used here.
    /// </summary>
    private const string DoubleTable = "TimeSeriesDataSampleDouble";

    /// <summary>
    /// Minimal ITimeSeriesPersistableProperties implementation for SavePropertiesAsync; either time
    /// may be null.
    /// </summary>
    private sealed record Properties(DateTime? LastComputeTime, DateTime? LockTime) : ITimeSeriesPersistableProperties;

    [Fact]
    public async Task SaveAsyncInsertsANewContainerRenamesAStoredOneAndFindAsyncFindsItByNameOrAmongAll()
    {
        var host = new Host(database);
        // A Guid suffix keeps the name unique in the database shared by the whole collection, so
        // the Single lookups below cannot meet another test's container.
        var name = "container " + Guid.NewGuid();

        var id = await host.ContainerRepository.SaveAsync(new PostgreSqlTimeSeriesDataContainer { Name = name });
        // Saving with an existing Id returns that same id rather than inserting a second row.
        var sameId = await host.ContainerRepository.SaveAsync(new PostgreSqlTimeSeriesDataContainer { Id = id, Name = name });

        Assert.Equal(id, sameId);
        var found = Assert.Single(await host.ContainerRepository.FindAsync(new TimeSeriesDataContainerCriteria { Name = name }));
        Assert.Equal((id, name), (found.Id!.Value, found.Name));
        var all = await host.ContainerRepository.FindAsync(new TimeSeriesDataContainerCriteria());
        Assert.Contains(all, container => container.Id == id);
        // An empty-string name finds nothing, while criteria with no Name at all return every
        // container.
        Assert.Empty(await host.ContainerRepository.FindAsync(new TimeSeriesDataContainerCriteria { Name = "" }));
        var renamed = "renamed " + Guid.NewGuid();
        Assert.Equal(id, await host.ContainerRepository.SaveAsync(new PostgreSqlTimeSeriesDataContainer { Id = id, Name = renamed }));
        Assert.Equal(id, Assert.Single(await host.ContainerRepository.FindAsync(new TimeSeriesDataContainerCriteria { Name = renamed })).Id);
    }

    [Fact]
    public async Task GetAsyncCreatesTheInstanceOnFirstUseCachesItAndReadsTheSampleTimesOfTheJoinedTable()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();

        var created = await host.Instances.GetAsync(container, series.Id, DoubleTable, default);
        // Assert.Same proves the second call returns the held object, not a freshly read copy.
        Assert.Same(created, await host.Instances.GetAsync(container, series.Id, DoubleTable, default));
        // A second repository object over a data source with pooling off, so its calls do not go
        // through host.Instances.
        var unpooled = new PostgreSqlTimeSeriesInstanceRepository(new Em2sNpgsqlDataSourceProvider(
            Options.Create(new TimeSeriesRepositoryOptions { ConnectionString = database.ConnectionString + ";Pooling=false" })));
        await unpooled.GetAsync(container, series.Id, DoubleTable, default);
        var later = Series<double>.New();
        // A token that is already cancelled must raise an OperationCanceledException, and the next
        // call for the same id must still succeed, so the cancelled attempt leaves nothing that
        // blocks a retry.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => unpooled.GetAsync(container, later.Id, DoubleTable, new CancellationToken(true)));
        Assert.NotNull(await unpooled.GetAsync(container, later.Id, DoubleTable, default));
        // No samples have been saved yet, so the first sample time is still null.
        Assert.Null(created.FirstDataSampleTime);

        await host.Doubles.SaveDataSamplesAsync(container,
            [new TimeSeriesDataSamples<double>(series, [DataSample.Create(At(12), 2.0), DataSample.Create(At(10), 1.0)])]);

        // A new Host gives a fresh repository, so the instance is read from the database; the
        // samples were saved out of order, and the times still come out as At(10) first and At(12)
        // last.
        var loaded = await new Host(database).Instances.GetAsync(container, series.Id, DoubleTable, default);
        Assert.Equal(created.Id, loaded.Id);
        Assert.Equal((At(10), At(12)), (loaded.FirstDataSampleTime, loaded.LastDataSampleTime));
    }

    [Fact]
    public async Task RefreshCacheAsyncSetsTheGivenTimesAndRefreshAsyncReadsThemBackFromTheDatabase()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        var other = Series<double>.New();
        await host.Doubles.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series, [DataSample.Create(At(10), 1.0)])]);
        var instance = await host.Instances.GetAsync(container, series.Id, DoubleTable, default);
        var otherInstance = await host.Instances.GetAsync(container, other.Id, DoubleTable, default);

        // A null last time keeps At(10), while the first becomes At(1) even though no sample
        // exists there; the change is made on the in-memory instance.
        await host.Instances.RefreshCacheAsync(container, series.Id, At(1), null, DoubleTable, default);
        Assert.Equal((At(1), At(10)), (instance.FirstDataSampleTime, instance.LastDataSampleTime));

        var queried = await host.Instances.QueryTimeSeriesInstancesAsync(container, [instance.Id], DoubleTable, default);
        Assert.Equal(instance.Id, Assert.Single(queried).Value.Id);
        // An empty id list returns every instance of the container in this table, here the two
        // created above.
        Assert.Equal(2, (await host.Instances.QueryTimeSeriesInstancesAsync(container, [], DoubleTable, default)).Count);

        // RefreshAsync is called with an empty list and must not throw.
        await host.Instances.RefreshAsync(container, [], DoubleTable, default);
        await host.Instances.RefreshAsync(container, [instance], DoubleTable, default);
        // Reading back replaces the in-memory At(1) with the stored At(10); otherInstance was not
        // passed, so its first time stays null.
        Assert.Equal((At(10), At(10)), (instance.FirstDataSampleTime, instance.LastDataSampleTime));
        Assert.Null(otherInstance.FirstDataSampleTime);
    }

    [Fact]
    public async Task SavedPropertiesAreReadBackByANewHostForDoubleAndBinarySeries()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var doubles = Series<double>.New();
        // Series<string> goes through host.Binaries, the second sample kind.
        var binaries = Series<string>.New();

        await host.Doubles.SavePropertiesAsync(container, doubles, new Properties(At(8), At(9)));
        await host.Binaries.SavePropertiesAsync(container, binaries, new Properties(At(10), null));

        // A second Host rules out reading the values back from the first Host's objects.
        var reader = new Host(database);
        var doubleProperties = await reader.Doubles.GetPropertiesAsync(container, doubles);
        var binaryProperties = await reader.Binaries.GetPropertiesAsync(container, binaries);
        Assert.Equal((At(8), At(9)), (doubleProperties.LastComputeTime, doubleProperties.LockTime));
        Assert.Equal((At(10), (DateTime?)null), (binaryProperties.LastComputeTime, binaryProperties.LockTime));
    }

    [Fact]
    public async Task AnEmptyTimeSeriesIdOrANullContainerIsRefused()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();

        // Guid.Empty gives an ArgumentException, while a null container or a null argument gives
        // an ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentException>(() => host.Instances.GetAsync(container, Guid.Empty, DoubleTable, default));
        await Assert.ThrowsAsync<ArgumentNullException>(() => host.Instances.GetAsync(null!, Guid.NewGuid(), DoubleTable, default));
        await Assert.ThrowsAsync<ArgumentNullException>(() => host.ContainerRepository.SaveAsync(null!));
        await Assert.ThrowsAsync<ArgumentNullException>(() => host.Doubles.SavePropertiesAsync(null!, Series<double>.New(), new Properties(null, null)));
    }
}
