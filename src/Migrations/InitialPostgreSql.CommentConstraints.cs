/*
 * Sets up the keys for a table linking time-series instances to data sample comments: a primary
 * key over caller-chosen columns and two restrict-on-delete foreign keys.
 */
using System;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    public partial class InitialPostgreSql
    {
        /// <summary>
        /// Generic so it accepts the column type built inside a CreateTable call; each expression
        /// picks which column fills a key role.
        /// </summary>
        private static void AddTimeSeriesInstanceDataSampleCommentConstraints<TColumns>(
            CreateTableBuilder<TColumns> table,
            Expression<Func<TColumns, object>> key,
            Expression<Func<TColumns, object>> instanceId,
            Expression<Func<TColumns, object>> commentId)
        {
            table.PrimaryKey("pk_time_series_instance_data_sample_comments", key);
            // Restrict makes deleting a comment still referenced here fail instead of cascading.
            table.ForeignKey(
                name: "FK_TimeSeriesInstanceDataSampleComment_DataSampleComment",
                column: commentId,
                principalTable: "DataSampleComment",
                principalColumn: "id",
                onDelete: ReferentialAction.Restrict);
            // Same rule for instances.
            table.ForeignKey(
                name: "FK_TimeSeriesInstanceDataSampleComment_TimeSeriesInstance",
                column: instanceId,
                principalTable: "TimeSeriesInstance",
                principalColumn: "id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
