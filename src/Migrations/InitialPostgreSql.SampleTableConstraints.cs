/*
 * Declares the primary and foreign keys of two sample tables in the initial PostgreSQL migration
 * by building lambda expressions at runtime over the column type that the table builder supplies.
 * Each method reads the instance_id and time properties of that type, makes them the composite
 * primary key, and links instance_id to TimeSeriesInstance.id with cascade delete. The two methods
 * differ only in constraint names.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using System;
using System.Linq.Expressions;

#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    public partial class InitialPostgreSql : Migration
    {
        [Serializable]
        private sealed class SampleTableConstraints
        {
            /// <summary>
            /// Expression.Property throws if TColumns lacks an instance_id or time property, so the
            /// column names must match the table's column definition exactly.
            /// </summary>
            internal void ConfigureBinarySamples<TColumns>(CreateTableBuilder<TColumns> table)
            {
                var x = Expression.Parameter(typeof(TColumns), "x");
                var instanceId = Expression.Property(x, "instance_id");
                var time = Expression.Property(x, "time");
                // The tuple type follows the property types: an int instance_id and a DateTime
                // time, for example, give Tuple<int, DateTime>.
                var keyType = typeof(Tuple<,>).MakeGenericType(instanceId.Type, time.Type);
                // The constructor's arguments list the key columns in order, instance_id first and
                // then time.
                table.PrimaryKey("pk_time_series_data_sample_binaries",
                    Expression.Lambda<Func<TColumns, object>>(
                        Expression.New(keyType.GetConstructor(new[] { instanceId.Type, time.Type }), instanceId, time), x));
                table.ForeignKey(
                    name: "FK_TimeSeriesDataSampleBinary_TimeSeriesInstance",
                    column: Expression.Lambda<Func<TColumns, object>>(Expression.Convert(instanceId, typeof(object)), x),
                    principalTable: "TimeSeriesInstance",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            }
            /// <summary>
            /// Builds the same constraints as ConfigureBinarySamples, with only the names changed
            /// for the double table.
            /// </summary>
            internal void ConfigureDoubleSamples<TColumns>(CreateTableBuilder<TColumns> table)
            {
                var x = Expression.Parameter(typeof(TColumns), "x");
                var instanceId = Expression.Property(x, "instance_id");
                var time = Expression.Property(x, "time");
                var keyType = typeof(Tuple<,>).MakeGenericType(instanceId.Type, time.Type);
                table.PrimaryKey("pk_time_series_data_sample_doubles",
                    Expression.Lambda<Func<TColumns, object>>(
                        Expression.New(keyType.GetConstructor(new[] { instanceId.Type, time.Type }), instanceId, time), x));
                table.ForeignKey(
                    name: "FK_TimeSeriesDataSampleDouble_TimeSeriesInstance",
                    column: Expression.Lambda<Func<TColumns, object>>(Expression.Convert(instanceId, typeof(object)), x),
                    principalTable: "TimeSeriesInstance",
                    principalColumn: "id",
                    onDelete: ReferentialAction.Cascade);
            }
        }
    }
}
