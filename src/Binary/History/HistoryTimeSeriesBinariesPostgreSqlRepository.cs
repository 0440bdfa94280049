/*
 * Reads past states of binary time series from a PostgreSQL history table, for either an instant
 * query or an interval query, and both need a snapshot time. Each read builds one SQL text from
 * the table name, alias and query, and opens one connection. For each requested series, it then
 * looks up the stored instance through the instance repository and passes the connection, SQL and
 * value reader to the shared sample accessor. Results keep the order of the input list. Deletes,
 * saves and property calls throw NotSupportedException, so only the two read methods do work here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Npgsql;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Binary.History
{
    /// <summary>
    /// Implements Timeseries time-history operations at PostgreSql level for binary timeseries.
    /// </summary>
    /// <typeparam name="TValue">The value type of the time series.</typeparam>
    public class HistoryTimeSeriesBinariesPostgreSqlRepository<TValue>
        : IHistoryTimeSeriesRepository<TValue>
    {
        /// <summary>
        /// Shared by every unsupported member so that all rejections carry the same text.
        /// </summary>
        private const string NotSupportedOperationErrorMessage = "Operation not supported in history context";

        /// <summary>
        /// Type key sent with each series id to the instance repository, which picks the binary
        /// sample kind when it looks up the instance.
        /// </summary>
        private const string TimeSeriesDataSampleBinary = "TimeSeriesDataSampleBinary";
        /// <summary>
        /// The table name is quoted so PostgreSQL keeps its mixed case; unquoted, it would be
        /// folded to lower case and would no longer match.
        /// </summary>
        private const string TableName = "em2s.\"TimeSeriesDataSampleHistoryBinary\"";
        /// <summary>
        /// Alias the query builder uses to prefix the history table's columns.
        /// </summary>
        private const string TableAlias = "tsdshb";

        /// <summary>
        /// Taken once in the constructor and used by both read methods to open their connections.
        /// </summary>
        private readonly NpgsqlDataSource dataSource;
        private readonly ITimeSeriesInstanceRepository instanceRepository;
        private readonly IValueReader<TValue> valueReader;

        public HistoryTimeSeriesBinariesPostgreSqlRepository(
            ITimeSeriesInstanceRepository instanceRepository,
            Em2sNpgsqlDataSourceProvider provider,
            IValueReader<TValue > valueReader)
        {
            this.instanceRepository = instanceRepository;
            this.valueReader = valueReader;
            this.dataSource = provider.GetDataSource();
        }

        public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(
            TimeSeriesDataContainer dataContainer,
            TimeSeriesDataSamplesDeletionCriteria criteria,
            TimeSeriesDataSamplesDeletionOptions deletionOptions,
            CancellationToken cancellationToken = default)
        {
            // Throws at once, whatever the arguments, and never reaches the database.
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public Task DeleteDataSamplesStatusRecordsAsync(
            TimeSeriesDataContainer dataContainer,
            TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
            TimeSeriesDataSamplesStatusRecordsDeletionOptions deletionOptions,
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(
            TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries,
            InstantTimeSeriesQuery query,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));
            // A history read is taken as of this snapshot, so a query without one is rejected
            // before any connection is opened.
            ValidationHelper.IsNotNull(query.SnapshotTime, nameof(query.SnapshotTime));

            // Sized to the input so that each slot matches its series index; an empty list gives
            // an empty array and no instance lookups.
            var samples = new TimeSeriesDataSamples<TValue>[timeSeries.Count];

            // Built once, outside the loop, because the SQL depends only on the table and the
            // query; the instance for each series is passed to the accessor separately.
            var sqlQueryGetInstantHistory = PostgreSqlQueryBuilder.GetInstantHistoryQuery(
            TableName,
            TableAlias,
            query);

            // One connection serves every series in turn and is disposed when the method returns
            // or throws.
            await using var connection = await this.dataSource.OpenConnectionAsync(cancellationToken);

            for (var index = 0; index < timeSeries.Count; index++)
            {
                // Lookups and reads run one after another; an exception for any series ends the
                // whole call, and the samples already read for earlier series are lost.
                var timeSeriesInstance = await this.instanceRepository.GetAsync(
                     dataContainer, timeSeries[index].Id, TimeSeriesDataSampleBinary, cancellationToken);

                var dataSamples = await PostgreSqlDataSampleAccessor<TValue>.GetDataSamplesForInstantAsync(
                    connection, query, timeSeriesInstance, sqlQueryGetInstantHistory, this.valueReader, cancellationToken);

                samples[index] = new TimeSeriesDataSamples<TValue>(timeSeries[index], dataSamples);
            }

            return samples;
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(
            TimeSeriesDataContainer dataContainer,
            IReadOnlyList<ITimeSeries<TValue>> timeSeries,
            IntervalTimeSeriesQuery query,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer, nameof(dataContainer));
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(query, nameof(query));
            // Same checks as the instant overload; here the snapshot fixes which stored versions
            // the interval is read from.
            ValidationHelper.IsNotNull(query.SnapshotTime, nameof(query.SnapshotTime));

            var results = new TimeSeriesDataSamples<TValue>[timeSeries.Count];

            // Built once for all series, just as in the instant overload.
            var sqlQueryGetIntervalHistory = PostgreSqlQueryBuilder.GetIntervalHistoryQuery(
                 TableName,
                 TableAlias,
                 query);
            await using var connection = await this.dataSource.OpenConnectionAsync(cancellationToken);

            for (var index = 0; index < timeSeries.Count; index++)
            {
                var timeSeriesInstance = await this.instanceRepository.GetAsync(
                    dataContainer, timeSeries[index].Id, TimeSeriesDataSampleBinary, cancellationToken);

                // Uses the accessor's interval variant with the same connection, SQL and reader,
                // so the per-series steps match the instant overload.
                var dataSamples = await PostgreSqlDataSampleAccessor<TValue>.GetDataSamplesWithInIntervalAsync(
                    connection, query, timeSeriesInstance, sqlQueryGetIntervalHistory, this.valueReader, cancellationToken);
                results[index] = new TimeSeriesDataSamples<TValue>(timeSeries[index], dataSamples);
            }

            return results;
        }

        public Task<ITimeSeriesProperties> GetPropertiesAsync(
            TimeSeriesDataContainer dataContainer,
            ITimeSeries<TValue> timeSeries,
            CancellationToken cancellationToken = default)
        {
            // Properties are not served through the history path, so this call always throws.
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync(
            TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples,
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public Task SavePropertiesAsync(
            TimeSeriesDataContainer dataContainer,
            ITimeSeries<TValue> timeSeries,
            ITimeSeriesPersistableProperties properties,
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

    }
}
