// Uses the library as a host does: saves a few double samples of one series and reads them back.
// Usage: dotnet run --project examples/Em2s.Example -- "<connection string>"
// (or set EM2S_CONNECTION_STRING); the connection string puts em2s on the search path.
using Lordetro.Em2s.TimeSeries.PostgreSql;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.History;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using RallavikSystems.Em2s.TimeSeries;

// Npgsql reads this switch when it first maps types, so it has to be set before any context or
// data source below is created. It turns on Npgsql's legacy DateTime mapping, which the UTC
// `DateTime` values written further down rely on.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
// The connection string is taken from the first command-line argument, then from
// EM2S_CONNECTION_STRING, then from a local default that puts em2s on the search path. An empty
// first argument is not null, so it is used as given.
var connectionString = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("EM2S_CONNECTION_STRING")
    ?? "Host=127.0.0.1;Port=5432;Username=postgres;Database=em2s_example;Search Path=public,em2s";

// The design-time factory receives the connection string as its only argument. The context is
// disposed as soon as the schema is migrated, before any repository opens its own connections.
await using (var context = new PostgreSqlDbContextFactory().CreateDbContext([connectionString]))
{
    // EF Core applies only the migrations that are still pending, so running the example a second
    // time leaves the schema as it is.
    await context.Database.MigrateAsync();
}

// Only warnings and errors reach the console, so the repository's log stays quiet on a normal run.
using var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Warning));
// Feature flags are read from environment variables, and a flag with no definition is off. With no
// such variables set, every feature keeps its default.
var featureManager = new FeatureManager(new ConfigurationFeatureDefinitionProvider(new ConfigurationBuilder().AddEnvironmentVariables().Build()));
// The same options object and data-source provider are passed to every repository. The instances
// repository and value reader are built first because the history repository and the main
// repository take them as arguments.
var options = Options.Create(new TimeSeriesRepositoryOptions { ConnectionString = connectionString });
var provider = new Em2sNpgsqlDataSourceProvider(options);
var instances = new PostgreSqlTimeSeriesInstanceRepository(provider);
var containers = new PostgreSqlTimeSeriesDataContainerRepository(provider);
var valueReader = new DoubleValueReader();
var history = new HistoryTimeSeriesDoublePostgreSqlRepository(instances, provider, valueReader);
using var repository = new DoublePostgreSqlTimeSeriesRepository(options, loggerFactory.CreateLogger<DoublePostgreSqlTimeSeriesRepository>(),
    featureManager, provider, instances, history, valueReader);

const string containerName = "example";
// The container is found or created by name. The first match's Id is reused, and if nothing
// matches a new container is saved and its returned id is used. Repeated runs therefore write into
// the same container.
var containerId = (await containers.FindAsync(new TimeSeriesDataContainerCriteria { Name = containerName })).FirstOrDefault()?.Id
    ?? await containers.SaveAsync(new PostgreSqlTimeSeriesDataContainer { Name = containerName });
var container = new TimeSeriesDataContainer(containerId, containerName);
// The series id is fixed, so each run writes to and reads from the same series.
var series = new TemperatureSeries(new Guid("3f2b8c1e-5a4d-4e6f-9b7a-1c2d3e4f5a6b"));

// The kind is set to UTC explicitly, and the sample times below stay on whole hours.
var day = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
// Three samples are saved at 01:00, 02:00 and 03:00. Only the third is given a status (Validated);
// the other two keep the builder's default.
await repository.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(series,
[
    DataSample.Create(day.AddHours(1), 12.5),
    DataSample.Create(day.AddHours(2), 13.25),
    DataSample.Create(day.AddHours(3), 11.75).WithStatus(DataSampleStatus.Validated),
])]);

// The interval runs from midnight to the next midnight. Only one series is requested, so the
// result holds exactly one entry, which is why `Single` is used below.
var read = await repository.GetDataSamplesAsync(container, [series], new IntervalTimeSeriesQuery(day, day.AddDays(1)));
foreach (var sample in read.Single().DataSamples)
{
    // The "Z" is literal text after a UTC time, and the status is printed as its numeric priority.
    Console.WriteLine($"{sample.Time:yyyy-MM-dd HH:mm:ss}Z {sample.Value} (status {sample.Status.Priority})");
}

/// <summary>
/// A series needs nothing but an id to satisfy `ITimeSeries&lt;double&gt;`.
/// </summary>
internal sealed record TemperatureSeries(Guid Id) : ITimeSeries<double>;
