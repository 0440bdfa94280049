/*
 * Wires up the PostgreSQL time series repositories for tests the way a host application would, all
 * on the test database's connection provider. The constructor builds one in-memory feature flag
 * and one options object. It then passes the same instance repository, feature manager, options,
 * value readers and text converter to each repository that takes them. Series<T> and At give tests
 * fresh series ids and UTC timestamps, and NewContainerAsync saves a container with a distinct
 * name.
 */
using System.Text;
using Lordetro.Em2s.TimeSeries.PostgreSql.Binary.Forecast;
using Lordetro.Em2s.TimeSeries.PostgreSql.Binary.History;
using Lordetro.Em2s.TimeSeries.PostgreSql.Binary.Observed;
using Lordetro.Em2s.TimeSeries.PostgreSql.Comments;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Forecast;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.History;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.DataSamples;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

/// <summary>
/// A record, so two series with the same Guid compare equal.
/// </summary>
public sealed record Series<T>(Guid Id) : ITimeSeries<T>
{
    /// <summary>
    /// A fresh Guid per call keeps series from different tests apart.
    /// </summary>
    public static Series<T> New() => new(Guid.NewGuid());
}

/// <summary>
/// Converts text to UTF-8 bytes and back, as a host hands in for binary series.
/// </summary>
public sealed class TextConverter : IDataSampleValueConverter<string>
{
    public object ConvertTo(string value) => Encoding.UTF8.GetBytes(value);

    /// <summary>
    /// Throws InvalidCastException unless the stored value is a byte array.
    /// </summary>
    public string ConvertFrom(object value) => Encoding.UTF8.GetString((byte[])value);
}

/// <summary>
/// Joins the library's classes as a host does, on the tests' database and in a container of its own.
/// </summary>
public sealed class Host
{
    public Host(DatabaseFixture database, bool disableChangesetOnSave = false, int blockSize = 1000)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["FeatureManagement:DisableTimeSeriesDataSampleChangesetOnSave"] = disableChangesetOnSave.ToString(),
            })
            .Build();
        // This one manager is shared by the double, binary and both forecast repositories.
        var featureManager = new FeatureManager(new ConfigurationFeatureDefinitionProvider(configuration));
        // The one blockSize argument sets both the saving and the deletion block size.
        var options = Options.Create(new TimeSeriesRepositoryOptions
        {
            ConnectionString = database.ConnectionString,
            BlockSizeDataSamplesSaving = blockSize,
            BlockSizeDataSamplesDeletion = blockSize,
        });
        var provider = database.Provider;

        ContainerRepository = new PostgreSqlTimeSeriesDataContainerRepository(provider);
        // This instance repository is passed to every data repository and to the comment
        // repository.
        Instances = new PostgreSqlTimeSeriesInstanceRepository(provider);
        // One reader serves Doubles, its history repository and DoubleForecasts alike.
        var doubleReader = new DoubleValueReader();
        Doubles = new DoublePostgreSqlTimeSeriesRepository(options, NullLogger<DoublePostgreSqlTimeSeriesRepository>.Instance, featureManager,
            provider, Instances, new HistoryTimeSeriesDoublePostgreSqlRepository(Instances, provider, doubleReader), doubleReader);
        var converter = new TextConverter();
        // The reader wraps the same converter, and both go to Binaries, its history repository and
        // BinaryForecasts.
        var binaryReader = new BinaryValueReader<string>(converter);
        Binaries = new BinaryPostgreSqlTimeSeriesRepository<string>(Instances, provider, options, NullLogger<BinaryPostgreSqlTimeSeriesRepository<string>>.Instance,
            new HistoryTimeSeriesBinariesPostgreSqlRepository<string>(Instances, provider, binaryReader), featureManager, converter, binaryReader);
        DoubleForecasts = new DoublePostgreSqlTimeSeriesForecastDataRepository(options, NullLogger<DoublePostgreSqlTimeSeriesForecastDataRepository>.Instance,
            featureManager, provider, Instances, doubleReader);
        BinaryForecasts = new BinaryPostgreSqlTimeSeriesForecastDataRepository<string>(Instances, featureManager, provider,
            NullLogger<BinaryPostgreSqlTimeSeriesForecastDataRepository<string>>.Instance, options, converter, binaryReader);
        // The Entity Framework options use the fixture's connection string rather than the shared
        // provider, and ContextOptions exposes them.
        var contextOptions = new DbContextOptionsBuilder<PostgreSqlTimeSeriesContext>();
        contextOptions.UsePostgreSql(database.ConnectionString);
        ContextOptions = contextOptions.Options;
        Comments = new PostgreSqlDataSamplesCommentRepository(ContextOptions,
            NullLogger<PostgreSqlDataSamplesCommentRepository>.Instance, Instances);
    }

    public PostgreSqlTimeSeriesDataContainerRepository ContainerRepository { get; }
    public PostgreSqlTimeSeriesInstanceRepository Instances { get; }
    public DoublePostgreSqlTimeSeriesRepository Doubles { get; }
    public BinaryPostgreSqlTimeSeriesRepository<string> Binaries { get; }
    public DoublePostgreSqlTimeSeriesForecastDataRepository DoubleForecasts { get; }
    public BinaryPostgreSqlTimeSeriesForecastDataRepository<string> BinaryForecasts { get; }
    public DbContextOptions<PostgreSqlTimeSeriesContext> ContextOptions { get; }
    public PostgreSqlDataSamplesCommentRepository Comments { get; }

    /// <summary>
    /// A new container, saved through the container repository.
    /// </summary>
    public async Task<TimeSeriesDataContainer> NewContainerAsync()
    {
        // The Guid suffix gives each saved container a distinct name.
        var name = "container " + Guid.NewGuid();
        // SaveAsync returns the id, which is paired with the same name in the returned container.
        var id = await ContainerRepository.SaveAsync(new Models.PostgreSqlTimeSeriesDataContainer { Name = name });
        return new TimeSeriesDataContainer(id, name);
    }

    /// <summary>
    /// Only hour and minute vary, with seconds zero and kind UTC; At(13, 30) gives 13:30:00 on the
    /// fixed day. An hour outside 0 to 23 or a minute outside 0 to 59 makes the DateTime
    /// constructor throw.
    /// </summary>
    public static DateTime At(int hour, int minute = 0) => new(2024, 1, 1, hour, minute, 0, DateTimeKind.Utc);
}
