/*
 * Loads time series instance rows per data container and caches each container's loaded set as a
 * task keyed by container id. GetAsync serves from that cache and builds it on first use through
 * CreateTimeSeriesInstancesAsync. That method reads every instance of the container via
 * QueryTimeSeriesInstancesAsync and the query builder's SQL. RefreshAsync rereads chosen instances
 * by id and copies their times onto the caller's objects. RefreshCacheAsync sets sample times on
 * the instance that GetAsync returns.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Npgsql;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

public class PostgreSqlTimeSeriesInstanceRepository : ITimeSeriesInstanceRepository
{
    /// <summary>
    /// Shared empty id list; passing it adds no id filter, so the query returns the whole
    /// container.
    /// </summary>
    private static readonly IReadOnlyList<int> NoTimeSeriesInstanceIds = [];
    /// <summary>
    /// Per-container cache of loaded instance sets, keyed by container id; this class only adds
    /// entries and never removes them.
    /// </summary>
    private readonly ConcurrentDictionary<int, Task<IDataContainerTimeSeriesInstances>> dataContainerTimeSeriesInstances;
    private readonly NpgsqlDataSource dataSource;

    public PostgreSqlTimeSeriesInstanceRepository(Em2sNpgsqlDataSourceProvider provider)
    {
        dataSource = provider.GetDataSource();
        dataContainerTimeSeriesInstances = new ConcurrentDictionary<int, Task<IDataContainerTimeSeriesInstances>>();
    }

    
    public async Task<TimeSeriesInstance> GetAsync(
        TimeSeriesDataContainer dataContainer,
        Guid timeSeriesId,
        string tableToJoin,
        CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsValidId(timeSeriesId, nameof(timeSeriesId));
        
        // A cached set is reused whatever tableToJoin is passed, so the join table of the first
        // successful load decides the sample times for that container.
        if (dataContainerTimeSeriesInstances.TryGetValue(dataContainer.Id, out Task<IDataContainerTimeSeriesInstances> currentContainerTimeSeriesInstances))
        {
            IDataContainerTimeSeriesInstances currentInstances = await currentContainerTimeSeriesInstances;
            return await currentInstances.GetAsync(timeSeriesId, cancellationToken);
        }
        
        Task<IDataContainerTimeSeriesInstances> newContainerTimeSeriesInstances
            = CreateTimeSeriesInstancesAsync(dataContainer, tableToJoin, cancellationToken);
        
        IDataContainerTimeSeriesInstances dataContainerInstances = await newContainerTimeSeriesInstances;
        TimeSeriesInstance timeSeriesInstance = await dataContainerInstances.GetAsync(timeSeriesId, cancellationToken);
                
        // Caching happens only after both the load and the lookup succeed, so a thrown exception
        // leaves nothing cached. If two calls load the same container at once, TryAdd keeps the
        // first set added; the other caller's set is used once and then dropped.
        dataContainerTimeSeriesInstances.TryAdd(dataContainer.Id, newContainerTimeSeriesInstances);

        return timeSeriesInstance;
    }
    
    public async Task RefreshAsync(TimeSeriesDataContainer dataContainer,
        IEnumerable<TimeSeriesInstance> instances, string tableToJoin, CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(instances, nameof(instances));

        // An empty id list would read every instance of the container, so an empty sequence has
        // nothing to refresh.
        if (!instances.Any())
        {
            return;
        }

        // The instances sequence is enumerated once by Any, once here to collect ids, and once per
        // returned row below.
        IDictionary<Guid, TimeSeriesInstance> instancesInfo = await QueryTimeSeriesInstancesAsync(
            dataContainer, instances.Select(instance => instance.Id).ToArray(), tableToJoin, cancellationToken);

        foreach (KeyValuePair<Guid, TimeSeriesInstance> instanceInfo in instancesInfo)
        {
            // Single throws unless exactly one passed instance has this id, so a duplicate id in
            // the input fails here; passed instances whose ids the query did not return stay
            // unchanged.
            TimeSeriesInstance instance = instances.Single(instance => instance.Id == instanceInfo.Value.Id);
            instance.FirstDataSampleTime = instanceInfo.Value.FirstDataSampleTime;
            instance.LastComputeTime = instanceInfo.Value.LastComputeTime;
            instance.LockTime = instanceInfo.Value.LockTime;
            instance.LastDataSampleTime = instanceInfo.Value.LastDataSampleTime;
        }
    }

    public async Task RefreshCacheAsync(
        TimeSeriesDataContainer dataContainer,
        Guid timeSeriesId,
        DateTime? firstDataSampleTime,
        DateTime? lastDataSampleTime,
        string tableToJoin,
        CancellationToken cancellationToken)
    {

        TimeSeriesInstance timeSeriesInstanceToBeUpdated = await GetAsync(
                dataContainer, timeSeriesId, tableToJoin, cancellationToken);
                
        // A null argument leaves the current time in place, so a caller can update just one end of
        // the range.
        if (firstDataSampleTime.HasValue)
        {
            timeSeriesInstanceToBeUpdated.FirstDataSampleTime = firstDataSampleTime;
        }
        if (lastDataSampleTime.HasValue)
        {
            timeSeriesInstanceToBeUpdated.LastDataSampleTime = lastDataSampleTime;
        }
    }

    public async Task<IDictionary<Guid, TimeSeriesInstance>> QueryTimeSeriesInstancesAsync(
        TimeSeriesDataContainer dataContainer,
        IReadOnlyList<int> instanceIds,
        string tableToJoin,
        CancellationToken cancellationToken
    )
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
        ValidationHelper.IsNotNull(instanceIds, nameof(instanceIds));

        Dictionary<Guid, TimeSeriesInstance> timeSeriesInstances = new Dictionary<Guid, TimeSeriesInstance>();
        
        await using NpgsqlConnection connection = await dataSource.OpenConnectionAsync(cancellationToken);

        // Both parameters are always bound; with an empty list the generated SQL has no
        // @instanceIds reference.
        var queryParameters = new
        {
            dataContainerId = dataContainer.Id,
            instanceIds = instanceIds,
        };
        
        string sql = PostgreSqlInstanceQueryBuilder.PostgreSqlQueryTimeSeriesInstances(instanceIds, tableToJoin);
        
        var result = await connection.QueryAsync<TimeSeriesInstancePersistenceDto>(sql, queryParameters);
        
        foreach (var item in result)
        {
            TimeSeriesInstance timeSeriesInstance = item.ConvertToTimeSeriesInstances(item.Id);
            // Results are keyed by time series id, not instance id. Add would throw on a repeat,
            // but the query is limited to one container, and the ON CONFLICT target in the insert
            // implies a unique (Data_Container_Id, Time_Series_Id) pair.
            timeSeriesInstances.Add(item.Time_Series_Id, timeSeriesInstance);
        }
        
        return timeSeriesInstances;
    }

    
    private async Task<IDataContainerTimeSeriesInstances> CreateTimeSeriesInstancesAsync(
        TimeSeriesDataContainer dataContainer,
        string tableToJoin,
        CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));

        IDictionary<Guid, TimeSeriesInstance> instances = await QueryTimeSeriesInstancesAsync(dataContainer, NoTimeSeriesInstanceIds, tableToJoin, cancellationToken);

        return new PostgreSqlDataContainerTimeSeriesInstances(instances, dataContainer, dataSource);
    }
}
