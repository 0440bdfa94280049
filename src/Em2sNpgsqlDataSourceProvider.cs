/*
 * Lazily builds one NpgsqlDataSource from the repository options' connection string, with the time
 * series composite types mapped, and returns that same instance to every caller.
 */
using Microsoft.Extensions.Options;

using Npgsql;

using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

public class Em2sNpgsqlDataSourceProvider
{
    private readonly object objectLock;
    private readonly string connectionString;
    private NpgsqlDataSource? dataSource;

    public Em2sNpgsqlDataSourceProvider(IOptions<TimeSeriesRepositoryOptions> repositoryOptions)
    {
        objectLock = new object();
        connectionString = repositoryOptions.Value.ConnectionString;
    }

    public NpgsqlDataSource GetDataSource()
    {
        // The outer check avoids the lock once the source exists; the inner check keeps two
        // threads that both saw null from building two sources.
        if (null == dataSource)
        {
            lock (objectLock)
            {
                if (null == dataSource)
                {
                    var dataSourceBuilder = new NpgsqlDataSourceBuilder(connectionString);

                    // The mappings must be added before Build, because they apply only to sources
                    // built afterwards.
                    _ = dataSourceBuilder.MapPostgreSqlTimeSeriesCompositeTypes();

                    dataSource = dataSourceBuilder.Build();
                }
            }
        }

        return dataSource;
    }
}
