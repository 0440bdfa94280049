/*
 * Reads and writes rows of em2s."TimeSeriesDataContainer" through Dapper. The connections come
 * from an NpgsqlDataSource taken from the provider once, in the constructor. Each call opens its
 * own connection and disposes it when the call ends, so calls share no connection state. FindAsync
 * lists containers, optionally filtered by name, and SaveAsync inserts or renames one and returns
 * its id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using Npgsql;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

public class PostgreSqlTimeSeriesDataContainerRepository : ITimeSeriesDataContainerRepository
{
    private readonly NpgsqlDataSource dataSource;

    public PostgreSqlTimeSeriesDataContainerRepository(Em2sNpgsqlDataSourceProvider provider)
    {
        dataSource = provider.GetDataSource();
    }

    public async Task<IReadOnlyList<ITimeSeriesDataContainerInfo>> FindAsync(
        TimeSeriesDataContainerCriteria criteria,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(criteria, nameof(criteria));
            
        await using NpgsqlConnection connection = await dataSource.OpenConnectionAsync(cancellationToken);
            
        // A null name selects every container; any other value, an empty string included, is
        // compared with = against the name column. Both queries sort by id.
        string sql = criteria.Name != null
            ? @"SELECT * FROM em2s.""TimeSeriesDataContainer"" WHERE name = @criteriaName ORDER BY id;"
            : @"SELECT * FROM em2s.""TimeSeriesDataContainer"" ORDER BY id;";

        DynamicParameters parameters = new DynamicParameters();
        if (criteria.Name != null)
        {
            parameters.Add("criteriaName", criteria.Name);
        }
            
        IEnumerable<PostgreSqlTimeSeriesDataContainer> existingSqlContainer
            = await connection.QueryAsync<PostgreSqlTimeSeriesDataContainer>(sql, parameters);

        // ToArray runs before the method returns, so the rows are fully materialized before the
        // connection is disposed.
        return existingSqlContainer.ToArray();
    }

    /// <summary>
    /// Returns the container's database id; only a new container leads to an insert, an existing
    /// one has its name updated.
    /// </summary>
    public async Task<int> SaveAsync(
        ITimeSeriesDataContainerInfo dataContainer,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            
        await using NpgsqlConnection connection = await dataSource.OpenConnectionAsync(cancellationToken);
            
        DynamicParameters parameters = new DynamicParameters();
        PostgreSqlTimeSeriesDataContainer dbContainer;

        // A null Id means insert; RETURNING id hands back the generated key, which is then stored
        // on the new object.
        if (dataContainer.Id == null) // Container does not exists in database, new Save
        {
            dbContainer = new PostgreSqlTimeSeriesDataContainer { Name = dataContainer.Name };

            parameters.Add("dbContainerName", dbContainer.Name);
            string insertSql = @"INSERT INTO em2s.""TimeSeriesDataContainer"" (name) VALUES (@dbContainerName) RETURNING id;";
            int id = await connection.ExecuteScalarAsync<int>(insertSql, parameters);
            dbContainer.Id = id;
        }
        else // Existing container
        {
            parameters.Add("dbContainerId", dataContainer.Id);
            parameters.Add("dbContainerName", dataContainer.Name);
            // RETURNING * maps the updated row onto the container model; a non-null Id that
            // matches no row yields no row and a default result.
            string existingSql = @"UPDATE em2s.""TimeSeriesDataContainer"" SET name = @dbContainerName WHERE id = @dbContainerId RETURNING *;";
            dbContainer = await connection.QuerySingleOrDefaultAsync<PostgreSqlTimeSeriesDataContainer>(existingSql, parameters);

            // The UPDATE above has stored the name; the returned object takes it too.
            dbContainer.Name = dataContainer.Name;
        }
        
        return dbContainer.Id.Value;
    }
}
