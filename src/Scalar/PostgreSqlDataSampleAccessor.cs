/*
 * Validates arguments for the interval and instant data sample reads, then delegates each to the
 * generic accessor of the same name one namespace up. Query, instance and SQL text must be
 * non-null and the instance id must pass IsPositive; the connection is passed on unchecked.
 */
using Dapper;
using NpgsqlTypes;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using Npgsql;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar;

public static class PostgreSqlDataSampleAccessor<T>
{
    public static async Task<IEnumerable<DataSample<T>>> GetDataSamplesWithInIntervalAsync(
        NpgsqlConnection npgsqlConnection,
        IntervalTimeSeriesQuery query,
        TimeSeriesInstance timeSeriesInstance,
        string sqlQuery,
        IValueReader<T> valueReader,
        CancellationToken token = default)
    {
        ValidationHelper.IsNotNull(query, nameof(query));
        ValidationHelper.IsNotNull(timeSeriesInstance, nameof(timeSeriesInstance));
        ValidationHelper.IsNotNull(sqlQuery, nameof(sqlQuery));
        ValidationHelper.IsPositive(timeSeriesInstance.Id, nameof(timeSeriesInstance.Id));

        // The PostgreSql qualifier resolves to the parent namespace's class; an unqualified name
        // would bind to this class and call itself endlessly.
        return await PostgreSql.PostgreSqlDataSampleAccessor<T>.GetDataSamplesWithInIntervalAsync(
            npgsqlConnection, query, timeSeriesInstance, sqlQuery, valueReader, token);
    }

    public static async Task<IEnumerable<DataSample<T>>> GetDataSamplesForInstantAsync(
        NpgsqlConnection npgsqlConnection,
        InstantTimeSeriesQuery query,
        TimeSeriesInstance timeSeriesInstance,
        string sqlQuery,
        IValueReader<T> valueReader,
        CancellationToken token = default)
    {
        ValidationHelper.IsNotNull(query, nameof(query));
        ValidationHelper.IsNotNull(timeSeriesInstance, nameof(timeSeriesInstance));
        ValidationHelper.IsNotNull(sqlQuery, nameof(sqlQuery));
        ValidationHelper.IsPositive(timeSeriesInstance.Id, nameof(timeSeriesInstance.Id));

        // Same delegation for the instant read, with its own query type.
        return await PostgreSql.PostgreSqlDataSampleAccessor<T>.GetDataSamplesForInstantAsync(
            npgsqlConnection, query, timeSeriesInstance, sqlQuery, valueReader, token);
    }
}
