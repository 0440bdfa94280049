/*
 * Reads double time series from the history table and answers instant and interval queries at a
 * required snapshot time. Every write, delete and property operation throws NotSupportedException.
 * Each query method builds its SQL once from the table name and alias, then opens one connection.
 * For each requested series it looks up the instance under the TimeSeriesDataSampleDouble type
 * name and runs the shared SQL through PostgreSqlDataSampleAccessor. Results go into the same
 * index as the requested series, so the output order matches the input order.
 */
using Npgsql;

using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.Instances;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.History
{
    public class HistoryTimeSeriesDoublePostgreSqlRepository : IHistoryTimeSeriesRepository<double>
    {
        private const string NotSupportedOperationErrorMessage = "Operation not supported in history context";
        /// <summary>
        /// The type name passed to the instance repository. Instances are looked up under the
        /// double data sample type even though the rows come from the history table.
        /// </summary>
        private const string TimeSeriesDataSampleDouble = "TimeSeriesDataSampleDouble";

        /// <summary>
        /// A schema-qualified table name placed into the generated SQL. The double quotes keep the
        /// mixed-case name as written, since PostgreSQL folds unquoted names to lower case.
        /// </summary>
        private const string TableName = "em2s.\"TimeSeriesDataSampleHistoryDouble\"";

        private const string TableAlias = "tsdshd";

        private readonly NpgsqlDataSource dataSource;
        private readonly ITimeSeriesInstanceRepository instanceRepository;
        private readonly IValueReader<double> valueReader;

        public HistoryTimeSeriesDoublePostgreSqlRepository(ITimeSeriesInstanceRepository instanceRepository,
            Em2sNpgsqlDataSourceProvider provider,
            IValueReader<double> valueReader)
        {
            this.instanceRepository = instanceRepository;
            this.valueReader = valueReader;
            // The data source is obtained once, here, and every query opens its connection from
            // it.
            dataSource = provider.GetDataSource();
        }

        public Task<SavedDataSamplesResult<double>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesDataSamples<double>> timeSeriesDataSamples,
            CancellationToken cancellationToken = default)
        {
            // History is read-only through this repository; saving is rejected before any argument
            // is used.
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<double>>> GetDataSamplesAsync(
            TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<double>> timeSeries,
            InstantTimeSeriesQuery query,
            CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer);
            ValidationHelper.IsNotNull(timeSeries);
            ValidationHelper.IsNotNull(query);
            // SnapshotTime is checked as well as the query itself, and the property name is passed
            // so a failure can name it.
            ValidationHelper.IsNotNull(query.SnapshotTime, nameof(query.SnapshotTime));

            // The array is sized to the number of series. An empty list returns an empty array,
            // although a connection is still opened first.
            var samples = new TimeSeriesDataSamples<double>[timeSeries.Count];
            // The SQL text is built once outside the loop and reused for every series; only the
            // instance passed with it changes.
            var sqlQueryGetInstantHistory = PostgreSqlQueryBuilder.GetInstantHistoryQuery(TableName, TableAlias, query);

            // One connection is shared by all series in turn. await using disposes it when the
            // method exits, including when a lookup or query throws.
            await using NpgsqlConnection connection = await dataSource.OpenConnectionAsync(cancellationToken);

            for (int i = 0; i < timeSeries.Count; i++)
            {
                // Instances are fetched one at a time, so n series cost n instance lookups and n
                // queries, run in sequence on the same connection.
                var timeSeriesInstance = await instanceRepository.GetAsync(dataContainer,
                    timeSeries[i].Id, TimeSeriesDataSampleDouble, cancellationToken);

                IEnumerable<DataSample<double>> dataSamples = await PostgreSqlDataSampleAccessor<double>
                    .GetDataSamplesForInstantAsync(connection,
                        query,
                        timeSeriesInstance,
                        sqlQueryGetInstantHistory,
                        valueReader,
                        cancellationToken);

                // Pairs the samples with the requested series at index i, keeping the results
                // aligned with the input.
                samples[i] = new TimeSeriesDataSamples<double>(timeSeries[i], dataSamples);
            }

            return samples;
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<double>>> GetDataSamplesAsync(
            TimeSeriesDataContainer dataContainer, IReadOnlyList<ITimeSeries<double>> timeSeries,
            IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainer);
            ValidationHelper.IsNotNull(timeSeries);
            ValidationHelper.IsNotNull(query);
            ValidationHelper.IsNotNull(query.SnapshotTime, nameof(query.SnapshotTime));

            var results = new TimeSeriesDataSamples<double>[timeSeries.Count];
            // Same flow as the instant overload, but with SQL built for the interval query and the
            // accessor's within-interval read.
            var sqlQueryGetIntervalHistory =
                PostgreSqlQueryBuilder.GetIntervalHistoryQuery(TableName, TableAlias, query);

            await using NpgsqlConnection
                connection = await dataSource.OpenConnectionAsync(cancellationToken);

            for (int i = 0; i < timeSeries.Count; i++)
            {
                var timeSeriesInstance = await instanceRepository
                    .GetAsync(dataContainer, timeSeries[i].Id, TimeSeriesDataSampleDouble, cancellationToken);

                IEnumerable<DataSample<double>> dataSamples =
                    await PostgreSqlDataSampleAccessor<double>.GetDataSamplesWithInIntervalAsync(connection, query,
                        timeSeriesInstance,
                        sqlQueryGetIntervalHistory, valueReader, cancellationToken);

                results[i] =
                    new TimeSeriesDataSamples<double>(timeSeries[i], dataSamples);
            }

            return results;
        }

        public Task<DeletedDataSamplesResult>
            DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer,
                TimeSeriesDataSamplesDeletionCriteria criteria,
                TimeSeriesDataSamplesDeletionOptions deletionOptions,
                CancellationToken cancellationToken = default)
        {
            // Deletions are not supported against history.
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public Task SavePropertiesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries<double> timeSeries,
            ITimeSeriesPersistableProperties properties, CancellationToken cancellationToken = default)
        {
            // Properties cannot be written through the history repository.
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public Task<ITimeSeriesProperties?> GetPropertiesAsync(TimeSeriesDataContainer dataContainer,
            ITimeSeries<double> timeSeries,
            CancellationToken cancellationToken = default)
        {
            // Properties are not read here either, so callers must obtain them elsewhere.
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }

        public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataContainer dataContainer,
            TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
            TimeSeriesDataSamplesStatusRecordsDeletionOptions deletionOptions,
            CancellationToken cancellationToken = default)
        {
            // Status records in history cannot be deleted.
            throw new NotSupportedException(NotSupportedOperationErrorMessage);
        }
    }
}
