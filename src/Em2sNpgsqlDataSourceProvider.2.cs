using Npgsql;
using FendaVia.DataSource.PostgreSql;
using FendaVia.Em2s;
using Microsoft.Extensions.Options;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;
public class Em2sNpgsqlDataSourceProvider
{
    private readonly IOptions<PostgreSqlOptions> options;
    public Em2sNpgsqlDataSourceProvider(IOptions<PostgreSqlOptions> options)
    {
        ValidationHelper.IsNotNull(options, nameof(options));
        this.options = options;
    }

    /// <summary>
    /// Builds a new data source on every call, so callers should keep the result rather than call
    /// this per operation.
    /// </summary>
    public NpgsqlDataSource GetDataSource()
    {
        var postgreSqlDataSourceBuilder = new PostgreSqlDataSourceBuilder(options.Value);
        if (postgreSqlDataSourceBuilder.Options.SourceType == PostgreSqlDataSourceType.FromSecrets)
        {
            // Credentials are read from secret files only for the FromSecrets source type; other
            // types use whatever the options already hold.
            postgreSqlDataSourceBuilder.UseSecretsFromFilesAsCredential();
        }
        // The builder may return a source that is not an NpgsqlDataSource; that case falls through
        // to the exception below.
        var dataSource = postgreSqlDataSourceBuilder.Build() as NpgsqlDataSource;

        if (dataSource is not null)
        {
            return dataSource;
        }

        var dataSourceType = postgreSqlDataSourceBuilder.Options.SourceType;
        throw new SourceInitializationException($"The PostgreSql data source has not been initalized for this source type: {dataSourceType}");
    }
}
