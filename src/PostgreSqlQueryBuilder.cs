/*
 * Builds PostgreSQL text from format templates for reading, upserting and deleting series samples.
 * Each read builder joins a SELECT list, a FROM, a WHERE and an ORDER BY in that order, taking the
 * optional parts from the query object. Filter values stay as named parameters such as @instanceId
 * for the caller to bind, while table names and aliases go into the text directly. History reads
 * prepend a CTE that picks each sample's version at a snapshot, observed reads can left join a
 * status record table, and forecast reads join samples to a single forecast row.
 */
using System.Text;
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.TimeSeries.PostgreSql
{
    public static class PostgreSqlQueryBuilder
    {
        #region Query models

        /// <summary>
        /// Every select starts with these seven columns, where {0} is the sample alias, and a NULL
        /// is_ignored reads as false. The clause has no trailing comma, so each optional part
        /// writes its own comma first.
        /// </summary>
        private const string BaseSelectClause = """
        SELECT {0}.time,
        {0}.updated_time,
        {0}.status,
        {0}.value,
        {0}.quality,
        COALESCE({0}.is_ignored, false) AS is_ignored,
        {0}.is_valid
        """;

        private const string TagsSelectClause = "{0}.tags";

        /// <summary>
        /// Status record columns begin with their own comma line and take a status_record_ prefix
        /// so they do not clash with sample columns of the same name. A sample with no matching
        /// record gets NULL in these columns, except status_record_is_ignored, which COALESCE makes
        /// false.
        /// </summary>
        private const string StatusRecordSelectClause = """
        ,
        {0}.updated_time AS status_record_updated_time,
        {0}.status AS status_record_status,
        {0}.value AS status_record_value,
        {0}.quality AS status_record_quality,
        COALESCE({0}.is_ignored, false) AS status_record_is_ignored,
        {0}.is_valid AS status_record_is_valid
        """;

        private const string StatusRecordTagsSelectClause = "{0}.tags AS status_record_tags";

        const string BaseFromClause = "FROM {0} as {1}";

        /// <summary>
        /// {0} and {1} are the status record table and alias, and {2} is the sample alias. A record
        /// must match the sample on both instance and time.
        /// </summary>
        const string StatusRecordJoinClause =
            """
            LEFT JOIN {0} as {1} ON (
                {2}.instance_id = {1}.instance_id
                AND {2}.time = {1}.time
            )
            """;

        const string BaseWhereClause = "WHERE {0}.instance_id = @instanceId";

        const string WhereClauseAfterTime = "AND {0}.time >= @queryTime";

        private const string WhereClauseBeforeTime = "AND {0}.time <= @queryTime";

        const string WhereClauseInterval = "AND {0}.time BETWEEN @queryStartTime AND @queryEndTime";

        const string IsIgnoredClause = "AND COALESCE({0}.is_ignored, false) = @isIgnored";

        const string IsValidClause = "AND {0}.is_valid = @isValid";

        const string IsMissingClause = "AND {0}.value IS NULL";

        const string IsNotMissingClause = "AND {0}.value IS NOT NULL";

        const string StatusIncludeClause = "AND {0}.status = ANY(@statusInclude)";

        const string StatusExcludeClause = "AND NOT {0}.status = ANY(@statusExclude)";

        const string OrderByClause = "ORDER BY {0}.time ASC;";

        #endregion

        #region History
        const string WithCteClause = """

            WITH data_samples_max_updated_by_time AS (
            SELECT "time", MAX(updated_time) AS MaxUpdatedDate
            FROM {0}
            WHERE updated_time <= @snapshotTime
                AND instance_id = @instanceId
                GROUP BY "time"
            )
        """;

        /// <summary>
        /// Joining on both time and updated_time keeps only the version the CTE chose for each
        /// time, which gives the series as of the snapshot.
        /// </summary>
        const string FromClauseHistory = """

                FROM {0} as {1}
                    JOIN data_samples_max_updated_by_time ON (
                        data_samples_max_updated_by_time.time = {1}."time"
                        AND data_samples_max_updated_by_time.MaxUpdatedDate = {1}.updated_time
                    )
        """;
        #endregion History

        #region Forecast
        /// <summary>
        /// The forecast table is the left side. The range check sits in ON, so it limits which
        /// samples join without removing the forecast, and a forecast with no sample in range still
        /// yields one row of NULL sample columns.
        /// </summary>
        const string BaseFromClauseForecast =
            """
            FROM
                {0} as {1}
            LEFT OUTER JOIN
                {2} as {3} ON
                (
                    {1}.id = {3}.forecast_id
                    AND {3}.time BETWEEN @queryStartTime AND @queryEndTime
                )
            """;

        const string BaseWhereClauseIntervalForecast =
            """
            WHERE
                {0}.instance_id = @instanceId
                AND {0}.time = @forecastTime
            """;
        #endregion forecast

        #region Tables definition

        /// <summary>
        /// Creates a session temp table with the columns of TimeSeriesDataSampleDouble and no rows.
        /// UpsertDataSampleDouble reads from it, so it must be filled first. Running this again in
        /// the same session fails while the table exists.
        /// </summary>
        internal static string CreateTempTable =>
            """
            CREATE TEMP TABLE temp_timeseries AS SELECT * FROM em2s."TimeSeriesDataSampleDouble" WITH NO DATA;
            """;
        #endregion Tables definition

        #region TimeSeries query

        /// <summary>
        /// Runs two statements. The insert adds new rows. On an existing instance and time it
        /// overwrites only when the stored status is at most 150 or the incoming status is 200, and
        /// only if some column differs. Example: stored 200 with incoming 150 stays unchanged,
        /// while stored 100 with incoming 50 and a new value is replaced. The update then copies
        /// staged values into existing status record rows that match on instance, time and status,
        /// and it creates none.
        /// </summary>
        internal static string UpsertDataSampleDouble => """
            INSERT INTO em2s."TimeSeriesDataSampleDouble" as target(instance_id, "time", updated_time, status, value, quality, is_ignored, is_valid, tags)
                    SELECT instance_id, "time", updated_time, status, value, quality, COALESCE(is_ignored, false), is_valid, tags
                    FROM temp_timeseries
                    ON CONFLICT (instance_id, "time")
                    DO UPDATE SET
                        value = EXCLUDED.value,
                        quality = EXCLUDED.quality,
                        is_ignored = EXCLUDED.is_ignored,
                        is_valid = EXCLUDED.is_valid,
                        status = EXCLUDED.status,
                        tags = EXCLUDED.tags,
                        updated_time = EXCLUDED.updated_time
                    WHERE (target.Status <= 150 OR EXCLUDED.Status = 200)
                    AND (EXCLUDED.value IS DISTINCT FROM target.Value
                    OR EXCLUDED.status IS DISTINCT FROM target.status
                        OR EXCLUDED.quality <> target.Quality
                        OR EXCLUDED.is_ignored <> target.is_ignored
                        OR EXCLUDED.is_valid <> target.is_valid
                        OR EXCLUDED.Tags IS DISTINCT FROM target.Tags );
                    UPDATE em2s."TimeSeriesDataSampleStatusRecordDouble" AS tsdssrd
                    SET
                        value = temp_timeseries.value,
                        quality = temp_timeseries.quality,
                        is_ignored = temp_timeseries.is_ignored,
                        is_valid = temp_timeseries.is_valid,
                        status = temp_timeseries.status,
                        tags = temp_timeseries.tags,
                        updated_time = temp_timeseries.updated_time
                    FROM temp_timeseries
                    WHERE
                        tsdssrd.instance_id = temp_timeseries.instance_id
                      AND tsdssrd."time" = temp_timeseries."time"
                      AND tsdssrd.status = temp_timeseries.status;
            """;
		#endregion TimeSeries query

        internal static string GetDeleteDataSampleQuery(string tableName) => $"""

            WITH time_series_to_delete AS
            ( SELECT instance_id, time
              FROM {tableName}
              WHERE instance_id = @instanceId
              AND ( (@queryStartTime IS NULL AND time <= @queryEndTime)
                  OR (@queryEndTime IS NULL AND time >= @queryStartTime)
                  OR (time BETWEEN @queryStartTime AND @queryEndTime) )
             ORDER BY time ASC
             LIMIT @blockSizeDataSamplesDeletion)
            DELETE
            FROM {tableName}
            WHERE (instance_id, time) IN
                ( SELECT instance_id, time
                 FROM time_series_to_delete);
        """;

        internal static string GetSelectForecastTimeQuery(string tableName) =>
            $"""
            WITH first_forecast AS (
                SELECT
                    tsfd."time",
                    tsfd.instance_id,
                    ROW_NUMBER() OVER (PARTITION BY tsfd.instance_id ORDER BY tsfd."time" DESC) AS rn
                FROM
                    {tableName} tsfd
                WHERE
                    tsfd."time" <= @queryStartTime
                    AND tsfd.instance_id = ANY(@instanceIds)
            )
            SELECT
                "time",
                instance_id
            FROM
                first_forecast
            WHERE
                rn = 1
            UNION
            SELECT
                "time",
                instance_id
            FROM
                {tableName}
            WHERE
                "time" BETWEEN @queryStartTime AND @queryEndTime
                AND instance_id = ANY (@instanceIds)
            ORDER BY
                instance_id,
                "time";
            """;

        internal static string GetIntervalHistoryQuery(string tableName, string tableAlias, TimeSeriesQueryBase query)
        {
            // CTE to get the max updated_date for each time (data sample history & data sample history status record)
            StringBuilder sb = new();
            sb.AppendFormat(WithCteClause, tableName).AppendLine();

            sb.Append(SelectClause(tableAlias, query));
            sb.AppendFormat(FromClauseHistory, tableName, tableAlias).AppendLine();
            sb.Append(WhereClause(tableAlias, query));
            sb.AppendFormat(OrderByClause, tableAlias);

            return sb.ToString();
        }

        internal static string GetInstantHistoryQuery(string tableName, string tableAlias, InstantTimeSeriesQuery query)
        {
            // CTE to get the max updated_date for each time (data sample history & data sample history status record)
            StringBuilder sb = new();
            sb.AppendFormat(WithCteClause, tableName).AppendLine();

            sb.Append(SelectClause(tableAlias, query));
            sb.AppendFormat(FromClauseHistory, tableName, tableAlias).AppendLine();
            sb.Append(WhereClause(tableAlias, query));
            sb.Append(OrderByClauseInstantTime(tableAlias, query));

            return sb.ToString();
        }

        internal static string GetIntervalForecast(string tableSampleName, string tableSampleAlias, string tableForecastName, string tableForecastAlias, TimeSeriesQueryBase query)
        {
            string selectClause = SelectClause(tableSampleAlias, query);
            string whereClause = WhereClauseForecast(tableForecastAlias, tableSampleAlias, query);
            StringBuilder sb = new StringBuilder();
            sb.Append(selectClause);
            sb.AppendFormat(BaseFromClauseForecast, tableForecastName, tableForecastAlias, tableSampleName, tableSampleAlias).AppendLine();
            sb.Append(whereClause);
            sb.AppendFormat(OrderByClause, tableSampleAlias);

            return sb.ToString();
        }

        /// <summary>
        /// SelectClause and FromClause both test IncludeRecordByStatus, so status record columns
        /// appear only together with the join that defines joinTableAlias.
        /// </summary>
        internal static string GetIntervalObservedQuery(string tableName, string tableAlias, string joinTableName, string joinTableAlias, IntervalTimeSeriesQuery query)
        {
            string selectClause = SelectClause(tableAlias, query, joinTableAlias);
            string fromClause = FromClause(tableName, tableAlias, joinTableName, joinTableAlias, query);
            string whereClause = WhereClause(tableAlias, query);

            StringBuilder sb = new();
            sb.Append(selectClause);
            sb.Append(fromClause);
            sb.Append(whereClause);
            sb.AppendFormat(OrderByClause, tableAlias);

            return sb.ToString();
        }

        internal static string GetInstantObservedQuery(string tableName, string tableAlias, string joinTableName, string joinTableAlias, InstantTimeSeriesQuery query)
        {
            string selectClause = SelectClause(tableAlias, query, joinTableAlias);
            string fromClause = FromClause(tableName, tableAlias, joinTableName, joinTableAlias, query);
            string whereClause = WhereClause(tableAlias, query);
            string orderBy = OrderByClauseInstantTime(tableAlias, query);

            StringBuilder sb = new();
            sb.Append(selectClause);
            sb.Append(fromClause);
            sb.Append(whereClause);
            sb.Append(orderBy);
            return sb.ToString();
        }

        /// <summary>
        /// Column order is fixed: base columns, optional tags, then status record columns and their
        /// optional tags. Without joinTableAlias the status record part is skipped even when
        /// IncludeRecordByStatus is true.
        /// </summary>
        static string SelectClause(string tableAlias, TimeSeriesQueryBase query, string? joinTableAlias = null)
        {
            StringBuilder sb = new();
            sb.AppendFormat(BaseSelectClause, tableAlias);
            sb.AppendLine();
            if (query.IncludeTags)
            {
                sb.Append(',');
                sb.AppendFormat(TagsSelectClause, tableAlias);
                sb.AppendLine();
            }

            if (!query.IncludeRecordByStatus || joinTableAlias == null)
            {
                return sb.ToString();
            }

            sb.AppendFormat(StatusRecordSelectClause, joinTableAlias);
            sb.AppendLine();
            if (query.IncludeTags)
            {
                sb.Append(',');
                sb.AppendFormat(StatusRecordTagsSelectClause, joinTableAlias);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        static string WhereClauseForecast(string tableForecastAlias, string tableSampleAlias, TimeSeriesQueryBase query)
        {
            StringBuilder whereClauseBuilder = new();
            whereClauseBuilder.AppendFormat(BaseWhereClauseIntervalForecast, tableForecastAlias).AppendLine();
            CommonWhereClause(tableSampleAlias, query, whereClauseBuilder);
            return whereClauseBuilder.ToString();
        }

        static string WhereClause(string tableAlias, TimeSeriesQueryBase query)
        {
            StringBuilder whereClauseBuilder = new();
            whereClauseBuilder.AppendFormat(BaseWhereClause, tableAlias);
            whereClauseBuilder.AppendLine();

            if (query is IntervalTimeSeriesQuery)
            {
                whereClauseBuilder.AppendFormat(WhereClauseInterval, tableAlias);
                whereClauseBuilder.AppendLine();
            }

            if (query is InstantTimeSeriesQuery instantQuery)
            {
                // AfterTime true gives time >= @queryTime and false gives time <= @queryTime; both
                // keep the query time itself.
                whereClauseBuilder.AppendLine(instantQuery.AfterTime ? string.Format(WhereClauseAfterTime, tableAlias) : string.Format(WhereClauseBeforeTime, tableAlias));
                whereClauseBuilder.AppendLine();
            }

            CommonWhereClause(tableAlias, query, whereClauseBuilder);
            return whereClauseBuilder.ToString();
        }

        static string FromClause(string tableName, string tableAlias, string joinTableName, string joinTableAlias, TimeSeriesQueryBase query)
        {
            var fromClause = new StringBuilder();
            fromClause.AppendFormat(BaseFromClause, tableName, tableAlias).AppendLine();
            if (query.IncludeRecordByStatus)
            {
                fromClause.AppendFormat(StatusRecordJoinClause, joinTableName, joinTableAlias, tableAlias).AppendLine();
            }

            return fromClause.ToString();
        }

        /// <summary>
        /// Each filter is added only when it is set, so its parameter is referenced only then. A
        /// NULL is_ignored counts as false. IsMissing true keeps NULL values and false keeps the
        /// rest. An empty status list adds no filter.
        /// </summary>
        static void CommonWhereClause(string tableAlias, TimeSeriesQueryBase query, StringBuilder whereClauseBuilder)
        {
            if (query.IsIgnored.HasValue)
            {
                whereClauseBuilder.AppendFormat(IsIgnoredClause, tableAlias).AppendLine();
            }
            
            if (query.IsValid.HasValue)
            {
                whereClauseBuilder.AppendFormat(IsValidClause, tableAlias).AppendLine();
            }

            if (query.IsMissing.HasValue)
            {
                whereClauseBuilder.AppendLine(query.IsMissing.Value ? string.Format(IsMissingClause, tableAlias) : string.Format(IsNotMissingClause, tableAlias));
            }

            if (query.Status.Includes.Count > 0)
            {
                whereClauseBuilder.AppendFormat(StatusIncludeClause, tableAlias).AppendLine();
            }

            if (query.Status.Excludes.Count > 0)
            {
                whereClauseBuilder.AppendFormat(StatusExcludeClause, tableAlias).AppendLine();
            }
        }

        static string OrderByClauseInstantTime(string tableAlias, InstantTimeSeriesQuery query) =>
            $"""
                        ORDER BY
                        {tableAlias}.time {(query.AfterTime ? "ASC" : "DESC")} LIMIT @limit;
                """;

    }
}
