/*
 * Assembles PostgreSQL text for reading and writing time series instance rows.
 * PostgreSqlQueryTimeSeriesInstances joins fixed fragments in a set order: the select list, FROM
 * with an optional LEFT JOIN on a sample table, WHERE on the container with an optional id filter,
 * then GROUP BY. Each result row therefore carries the earliest and latest joined sample time for
 * one instance. Values travel as the named parameters @dataContainerId and @instanceIds, which the
 * caller binds; only the join table name is placed into the text itself.
 */
using System.Collections.Generic;
using System.Text;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

public static class PostgreSqlInstanceQueryBuilder
{
    private const string BaseSelectClause =
        @"    SELECT
        tsi.time_series_id,
        tsi.id,
        tsi.last_compute_time,
        MIN(ttj.time) AS FirstDataSampleTime,
        MAX(ttj.time) AS LastDataSampleTime,
        tsi.lock_time";
    
    private const string BaseFromClause =
        @"    FROM
	em2s.""TimeSeriesInstance"" AS tsi";
    
    private const string BaseWhereClause =
        @" WHERE 
 tsi.data_container_id = @dataContainerId";
    
    private const string AndTsiIdAnyInstanceIds =
        @"AND tsi.id = ANY(@instanceIds)";
    
    /// <summary>
    /// Every non-aggregated select column is grouped, so MIN and MAX are computed per instance.
    /// </summary>
    private const string GroupByClause =
        @"   GROUP BY
       tsi.time_series_id,
       tsi.id,
       tsi.last_compute_time,
       tsi.lock_time;";

    internal static string PostgreSqlQueryTimeSeriesInstances(IReadOnlyList<int> instanceIds, string tableToJoin)
    {
        StringBuilder sqlBuilder = new StringBuilder();

        // Without a table name there is no join, so the first and last sample times are null
        // instead of the MIN/MAX over the missing ttj alias.
        sqlBuilder.Append(string.IsNullOrEmpty(tableToJoin) ? BaseSelectClause.Replace("ttj.time", "NULL::timestamp") : BaseSelectClause);
        sqlBuilder.Append(LeftJoinClause(tableToJoin));
        sqlBuilder.Append(WhereClause(instanceIds));
        sqlBuilder.Append(GroupByClause);
        return sqlBuilder.ToString();
    }

    private static string LeftJoinClause(string tableToJoin)
    {
        StringBuilder sqlBuilder = new StringBuilder();
        sqlBuilder.AppendLine(BaseFromClause);
        if (!string.IsNullOrEmpty(tableToJoin))
        {
            // Doubling each double quote keeps the name inside the quoted identifier, e.g. ab"c
            // becomes em2s."ab""c". The left join keeps instances that have no sample rows, and
            // their MIN and MAX come out null.
            string quotedTableToJoin = tableToJoin.Replace("\"", "\"\"");
            sqlBuilder.Append("LEFT JOIN ").Append("em2s").Append(".\"").Append(quotedTableToJoin).AppendLine(@""" AS ttj ON tsi.id = ttj.instance_id");
        }
        
        return sqlBuilder.ToString();
    }

    private static string WhereClause (IReadOnlyList<int> instanceIds)
    {
        StringBuilder sqlBuilder = new StringBuilder();
        sqlBuilder.AppendLine(BaseWhereClause);
        // With an empty list no id filter is added, so every instance of the container is
        // returned; CreateTimeSeriesInstancesAsync relies on this to load a whole container.
        if (instanceIds.Count > 0)
        {
            sqlBuilder.AppendLine(AndTsiIdAnyInstanceIds);
        }
        
        return sqlBuilder.ToString();
    }
    
    internal static
        string InsertTimeSeriesInstance => """

                                                       INSERT INTO em2s."TimeSeriesInstance" (Data_Container_Id, Time_Series_Id)
                                                       VALUES (@dataContainerId, @timeSeriesId)
                                                       ON CONFLICT (Data_Container_Id, Time_Series_Id) DO UPDATE
                                                           SET Data_Container_Id = excluded.Data_Container_Id,
                                                           Time_Series_Id = excluded.Time_Series_Id
                                                       RETURNING Id
                                           """;

    internal static 
        string UpdateTimeSeriesInstanceQuery => """

                                                       UPDATE em2s."TimeSeriesInstance"
                                                       SET last_compute_time = COALESCE(@LastComputeTime::TIMESTAMP(0), last_compute_time),
                                                           lock_time = COALESCE(@LockTime::TIMESTAMP(0), lock_time)
                                                       WHERE id = @InstanceId;
                                           """;

}
