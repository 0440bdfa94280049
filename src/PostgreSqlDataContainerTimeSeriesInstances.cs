using Dapper;

using Npgsql;

using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

/// <summary>
/// Represents time series instances for a data container in a PostgreSql database.
/// </summary>
public sealed class PostgreSqlDataContainerTimeSeriesInstances : IDataContainerTimeSeriesInstances
{
    /// <summary>
    /// Values are wrapped in Lazy so that, when several threads call GetOrAdd at once for the same
    /// id, only the winning Lazy runs CreateAsync and every caller awaits the same task.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Lazy<Task<TimeSeriesInstance>>> timeSeriesInstances;
    private readonly TimeSeriesDataContainer dataContainer;
    private readonly NpgsqlDataSource dataSource;

    public PostgreSqlDataContainerTimeSeriesInstances(IDictionary<Guid, TimeSeriesInstance> timeSeriesInstances, TimeSeriesDataContainer dataContainer, NpgsqlDataSource dataSource)
    {
        ValidationHelper.IsNotNull(timeSeriesInstances, nameof(timeSeriesInstances));

        this.dataContainer = dataContainer;
        this.dataSource = dataSource;

        // Instances known in advance are wrapped as tasks that have already completed, so lookups
        // for them never reach the database.
        this.timeSeriesInstances = new ConcurrentDictionary<Guid, Lazy<Task<TimeSeriesInstance>>>(
            timeSeriesInstances.Select(instance =>
                new KeyValuePair<Guid, Lazy<Task<TimeSeriesInstance>>>(instance.Key, new Lazy<Task<TimeSeriesInstance>>(() => Task.FromResult(instance.Value)))
            ));
    }

    /// <inheritdoc/>
    public async Task<TimeSeriesInstance?> GetAsync(Guid timeSeriesId, CancellationToken cancellationToken)
    {
        ValidationHelper.IsValidId(timeSeriesId, nameof(timeSeriesId));

        // The cancellation token from the first caller is captured for the shared creation task. A
        // faulted or canceled task is removed from the cache, so a later caller creates it again.
        var instance = timeSeriesInstances.GetOrAdd(timeSeriesId, (id) => new Lazy<Task<TimeSeriesInstance>>(() => CreateAsync(id, cancellationToken)));
        try
        {
            return await instance.Value;
        }
        catch
        {
            timeSeriesInstances.TryRemove(new KeyValuePair<Guid, Lazy<Task<TimeSeriesInstance>>>(timeSeriesId, instance));
            throw;
        }
    }

    /// <summary>
    /// Creates asynchronously a time series instances by its identifier.
    /// </summary>
    /// <param name="timeSeriesId">The time series identifier  to create.</param>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous create operation. The value of the TResult parameter contains a <see cref="TimeSeriesInstance"/>.</returns>
    /// <exception cref="OperationCanceledException">if <paramref name="cancellationToken"/> is canceled.</exception>
    public async Task<TimeSeriesInstance> CreateAsync(Guid timeSeriesId, CancellationToken cancellationToken)
    {
        await using var connection = await dataSource.OpenConnectionAsync(cancellationToken);

        // awkward cast to int based on Postgres returning int4 type
        var identifier = new
        {
            dataContainerId = dataContainer.Id,
            timeSeriesId = timeSeriesId
        };

        var sql = PostgreSqlInstanceQueryBuilder.InsertTimeSeriesInstance;

        // The insert returns the new instance id as a single scalar, which the database gives as
        // int4; Convert.ToInt32 also accepts other numeric types and fails on null.
        var result = await connection.ExecuteScalarAsync(sql, identifier);

        return new TimeSeriesInstance(Convert.ToInt32(result, CultureInfo.InvariantCulture));
    }
}
