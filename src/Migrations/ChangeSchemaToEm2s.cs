/*
 * Moves the 19 time-series tables out of the connection's default schema into a new em2s schema,
 * then installs stored procedures and triggers there, as one Entity Framework Core migration for
 * PostgreSQL. Up creates the schema and relocates each table by name. It then hands two lists of
 * embedded SQL resources to SqlScriptReader with em2s as the schema, procedures first and triggers
 * second. Down moves the same tables into public and drops em2s with whatever is still in it.
 * BuildTargetModel records the entity model as it stands after this migration, with column types,
 * keys, unique indexes and foreign keys, and maps every table to em2s.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Lordetro.Em2s.TimeSeries.PostgreSql;


#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    /// <summary>
    /// DbContext ties this migration to PostgreSqlTimeSeriesContext, so only that context's
    /// migrator picks it up. The Migration attribute gives the identifier that EF Core orders
    /// migrations by and records in its history table once the migration is applied.
    /// </summary>
    [DbContext(typeof(PostgreSqlTimeSeriesContext))]
    [Migration("20240918084735_ChangeSchemaToEm2s")]
    public class ChangeSchemaToEm2s : Migration
    {
        /// <summary>
        /// The schema must exist before any table can be moved into it, and the embedded scripts
        /// come last, after every table already sits in em2s. Each move keeps the table's name and
        /// changes only its schema, so rows are not copied.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // EnsureSchema creates em2s only when it is missing, so a database that already has
            // the schema does not fail here. Every move below needs this schema to exist.
            migrationBuilder.EnsureSchema(
                name: "em2s");

            // The name is the same on both sides and no source schema is given, so this becomes
            // ALTER TABLE ... SET SCHEMA em2s on a table found through the connection's search
            // path. If no such table exists, the migration fails at this statement.
            migrationBuilder.RenameTable(
                name: "TimeSeriesInstanceDataSampleComment",
                newName: "TimeSeriesInstanceDataSampleComment",
                newSchema: "em2s");

            // The comment link table has already moved while the instance table it references has
            // not. That works because a PostgreSQL foreign key is bound to the tables themselves,
            // not to their schema, so the order of these moves need not follow the key graph.
            migrationBuilder.RenameTable(
                name: "TimeSeriesInstance",
                newName: "TimeSeriesInstance",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDouble",
                newName: "TimeSeriesForecastDouble",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleStatusRecordDouble",
                newName: "TimeSeriesForecastDataSampleStatusRecordDouble",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleStatusRecordBinary",
                newName: "TimeSeriesForecastDataSampleStatusRecordBinary",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleHistoryDouble",
                newName: "TimeSeriesForecastDataSampleHistoryDouble",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleHistoryBinary",
                newName: "TimeSeriesForecastDataSampleHistoryBinary",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleDouble",
                newName: "TimeSeriesForecastDataSampleDouble",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleBinary",
                newName: "TimeSeriesForecastDataSampleBinary",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastBinary",
                newName: "TimeSeriesForecastBinary",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleStatusRecordDouble",
                newName: "TimeSeriesDataSampleStatusRecordDouble",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleStatusRecordBinary",
                newName: "TimeSeriesDataSampleStatusRecordBinary",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleHistoryDouble",
                newName: "TimeSeriesDataSampleHistoryDouble",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleHistoryBinary",
                newName: "TimeSeriesDataSampleHistoryBinary",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleDouble",
                newName: "TimeSeriesDataSampleDouble",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleBinary",
                newName: "TimeSeriesDataSampleBinary",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataContainer",
                newName: "TimeSeriesDataContainer",
                newSchema: "em2s");

            migrationBuilder.RenameTable(
                name: "DataSampleComment",
                newName: "DataSampleComment",
                newSchema: "em2s");

            // This is the last of the 19 moves, the same 19 tables that BuildTargetModel maps to
            // em2s and that Down moves back. A table added to this list also needs its matching
            // move in Down.
            migrationBuilder.RenameTable(
                name: "DataSampleHistorizationOption",
                newName: "DataSampleHistorizationOption",
                newSchema: "em2s");
            
            // These are manifest resource names: an embedded file is named by its namespace path
            // with folders joined by dots. Moving or renaming a .sql file under Programmability
            // therefore changes the string it must be listed under here.
            var sqlScriptsToEmbed = new List<string>
            {
                 "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Procedures.AddDataSampleDoubleProcedure.sql",
                 "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Procedures.DeleteDataSampleRecordsDoubleProcedure.sql",
                 "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Procedures.AddDataSampleBinaryProcedure.sql",
                 "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Procedures.DeleteDataSampleRecordsBinaryProcedure.sql",
                 "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Procedures.AddForecastDataSampleDoubleProcedure.sql",
                 "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Procedures.AddForecastDataSampleBinaryProcedure.sql"
            };

            // The trigger scripts are listed apart from the procedures and are handed over second,
            // in list order.
            var triggerSqlScriptsToEmbed = new List<string>
            {
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterDeleteOnTimeSeriesDataSampleDouble.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterDeleteOnTimeSeriesInstanceDataSampleComment.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterInsertOnTimeSeriesDataSampleDouble.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterUpdateOfStatusOnTimeSeriesDataSampleDouble.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterUpdateOnTimeSeriesDataSampleDouble.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterUpdateOnTimeSeriesDataSampleStatusRecordDouble.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.RaiseExceptionCommentTrigger.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterInsertOnTimeSeriesDataSampleBinary.sql",
                "Lordetro.Em2s.TimeSeries.PostgreSql.Migrations.Programmability.Triggers.AfterUpdateOnTimeSeriesDataSampleBinary.sql"
            };
            // Both calls receive this migration's builder and em2s as the schema, and both come
            // after every table move above. Procedures go first and trigger scripts second.
            SqlScriptReader.ExecuteSqlFromResource(migrationBuilder, sqlScriptsToEmbed, schema: "em2s");
            SqlScriptReader.ExecuteSqlFromResource(migrationBuilder, triggerSqlScriptsToEmbed, schema: "em2s");
        }

        /// <summary>
        /// Moves each table from "em2s" back into "public", using the same one-rename-per-table
        /// pattern as Up, then drops "em2s" with the functions, procedures and trigger functions
        /// that Up installed there (and so the triggers that run them). Indexes, constraints and
        /// owned sequences follow each table back, just as they did on the way in.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Here the source schema has to be named, because after Up the tables live in em2s
            // rather than wherever the search path points. The target is fixed as public, whatever
            // the default schema was before Up ran.
            migrationBuilder.RenameTable(
                name: "TimeSeriesInstanceDataSampleComment",
                schema: "em2s",
                newName: "TimeSeriesInstanceDataSampleComment",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesInstance",
                schema: "em2s",
                newName: "TimeSeriesInstance",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDouble",
                schema: "em2s",
                newName: "TimeSeriesForecastDouble",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleStatusRecordDouble",
                schema: "em2s",
                newName: "TimeSeriesForecastDataSampleStatusRecordDouble",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleStatusRecordBinary",
                schema: "em2s",
                newName: "TimeSeriesForecastDataSampleStatusRecordBinary",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleHistoryDouble",
                schema: "em2s",
                newName: "TimeSeriesForecastDataSampleHistoryDouble",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleHistoryBinary",
                schema: "em2s",
                newName: "TimeSeriesForecastDataSampleHistoryBinary",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleDouble",
                schema: "em2s",
                newName: "TimeSeriesForecastDataSampleDouble",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastDataSampleBinary",
                schema: "em2s",
                newName: "TimeSeriesForecastDataSampleBinary",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesForecastBinary",
                schema: "em2s",
                newName: "TimeSeriesForecastBinary",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleStatusRecordDouble",
                schema: "em2s",
                newName: "TimeSeriesDataSampleStatusRecordDouble",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleStatusRecordBinary",
                schema: "em2s",
                newName: "TimeSeriesDataSampleStatusRecordBinary",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleHistoryDouble",
                schema: "em2s",
                newName: "TimeSeriesDataSampleHistoryDouble",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleHistoryBinary",
                schema: "em2s",
                newName: "TimeSeriesDataSampleHistoryBinary",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleDouble",
                schema: "em2s",
                newName: "TimeSeriesDataSampleDouble",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataSampleBinary",
                schema: "em2s",
                newName: "TimeSeriesDataSampleBinary",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "TimeSeriesDataContainer",
                schema: "em2s",
                newName: "TimeSeriesDataContainer",
                newSchema: "public");

            migrationBuilder.RenameTable(
                name: "DataSampleComment",
                schema: "em2s",
                newName: "DataSampleComment",
                newSchema: "public");

            // This must stay the last move before the drop. DROP SCHEMA ... CASCADE removes any
            // table still in em2s together with its rows, so a table missing from these moves
            // would be lost rather than returned.
            migrationBuilder.RenameTable(
                name: "DataSampleHistorizationOption",
                schema: "em2s",
                newName: "DataSampleHistorizationOption",
                newSchema: "public");

            // The routines take the tables' row types, so the tables cannot be dropped while they
            // exist; only the tables' own objects have left "em2s" by now.
            migrationBuilder.Sql("DROP SCHEMA em2s CASCADE;");
        }

        /// <summary>
        /// Describes the whole entity model as it stands after this migration, and EF Core exposes
        /// it as this migration's target model. It names every entity by string and only builds
        /// metadata; nothing here touches the database. It has to keep matching the schema that Up
        /// leaves behind, table by table.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Relational:MaxIdentifierLength 63 matches PostgreSQL's limit of 63 bytes for a name.
            // The server cuts longer names, and several explicit constraint names below sit right
            // at or just under that length.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.4")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Integer keys generated by the database become GENERATED BY DEFAULT identity columns.
            // An insert may still supply its own Id, but the identity sequence does not advance
            // for it, so a later generated value can equal a hand-written Id and fail on the key.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);
            
            // Holds comment text and its audit columns. Instances link to it through
            // TimeSeriesInstanceDataSampleComment, so one comment row can be attached to many
            // instance and time pairs.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleComment", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer")
                    .HasColumnName("id");

                NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                // Required with a cap of 200 characters: the column is NOT NULL, so null is
                // refused, and character varying(200) refuses longer text.
                b.Property<string>("CreatedBy")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)")
                    .HasColumnName("created_by");

                // Precision 6 keeps microseconds. Without time zone, the clock value is stored as
                // given, with no offset and no conversion, so values written in different zones
                // cannot be told apart afterwards.
                b.Property<DateTime>("CreatedDateTime")
                    .HasColumnType("timestamp(6) without time zone")
                    .HasColumnName("created_date_time");

                // The text type has no length cap, unlike the name-like columns around it; only
                // null is refused.
                b.Property<string>("Message")
                    .IsRequired()
                    .HasColumnType("text")
                    .HasColumnName("message");

                b.Property<string>("Type")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("character varying(100)")
                    .HasColumnName("type");

                b.Property<string>("UpdatedBy")
                    .IsRequired()
                    .HasMaxLength(200)
                    .HasColumnType("character varying(200)")
                    .HasColumnName("updated_by");

                b.Property<DateTime>("UpdatedDateTime")
                    .HasColumnType("timestamp(6) without time zone")
                    .HasColumnName("updated_date_time");

                // The key name is snake_case, while the foreign and unique constraints further
                // down use FK_ and UQ_ names. Every name is given explicitly, so these strings,
                // not EF Core's naming conventions, decide what the database objects are called.
                b.HasKey("Id")
                    .HasName("pk_data_sample_comment");

                // Every ToTable call in this model names em2s, which is what keeps the model in
                // step with the moves in Up.
                b.ToTable("DataSampleComment", "em2s");
            });

            // Four flags and an identity key, with no relationship to any other entity in this
            // model. Each flag is a non-nullable boolean, so every row states all four.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleHistorizationOption", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<bool>("EnableForForecastBinaryData")
                        .HasColumnType("boolean")
                        .HasColumnName("enable_for_forecast_binary_data");

                    b.Property<bool>("EnableForForecastScalarData")
                        .HasColumnType("boolean")
                        .HasColumnName("enable_for_forecast_scalar_data");

                    b.Property<bool>("EnableForObservedBinaryData")
                        .HasColumnType("boolean")
                        .HasColumnName("enable_for_observed_binary_data");

                    b.Property<bool>("EnableForObservedScalarData")
                        .HasColumnType("boolean")
                        .HasColumnName("enable_for_observed_scalar_data");

                    b.HasKey("Id")
                        .HasName("pk_data_sample_historization_option");

                    b.ToTable("DataSampleHistorizationOption", "em2s");
                });

            // Containers group instances. Id is typed int? in the model, but as the primary key
            // the column is never null in the database, and identity assigns it on insert.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataContainer", b =>
                {
                    b.Property<int?>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int?>("Id"));

                    // Name is required and capped at 200 characters, with the column type stated
                    // directly as character varying(200). The unique index below also makes each
                    // name distinct.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .IsUnicode(false)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("name");

                    b.HasKey("Id")
                        .HasName("pk_time_series_data_container");

                    // Unique index UQ_TimeSeriesDataContainer: inserting a container whose name
                    // equals an existing one fails on this index.
                    b.HasIndex("Name")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesDataContainer");

                    b.ToTable("TimeSeriesDataContainer", "em2s");
                });

            // Observed binary samples, one row per instance and whole second, with the value
            // stored as bytea. The double sample table has the same columns except Value, and the
            // history and status-record tables build on this same set.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleBinary", b =>
                {
                    // This column is both the first key part and the foreign key to
                    // TimeSeriesInstance declared further down. It has no identity, so the writer
                    // always supplies it.
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    // timestamp(0) keeps whole seconds and rounds any fraction: 10:15:30.6 is
                    // stored as 10:15:31, and 10:15:30.2 as 10:15:30. Because Time is in the key,
                    // samples for one instance at 10:15:30.2 and 10:15:30.4 share a key, and a
                    // plain insert of the second fails.
                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    // bool? maps to a nullable boolean, so this column has three states (true,
                    // false and null), while IsValid next to it has only two.
                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    // PostgreSQL has no one-byte integer, so byte maps to smallint. The column
                    // itself could hold up to 32767, but the model reads it as a byte, whose range
                    // is 0 to 255.
                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    // Without IsRequired the column is nullable, and the text type has no length
                    // cap.
                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    // Kept to microseconds, unlike Time. The history tables carry a column of the
                    // same name and precision as part of their keys.
                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    // byte[] without IsRequired gives a nullable bytea column, so a sample row can
                    // exist with no value at all.
                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    // The composite key runs (instance_id, time) in that order, so its index also
                    // serves lookups by instance alone or by an instance and a time range.
                    b.HasKey("InstanceId", "Time")
                        .HasName("pk_time_series_data_sample_binary");

                    b.ToTable("TimeSeriesDataSampleBinary", "em2s");
                });

            // Same shape as the binary sample table; only the Value column differs.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleDouble", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    // double? maps to a nullable double precision, so, as in the binary table, a
                    // sample row can exist without a value.
                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "Time")
                        .HasName("pk_time_series_data_sample_double");

                    b.ToTable("TimeSeriesDataSampleDouble", "em2s");
                });

            // Binary sample history: the sample columns plus ChangeType, keyed so that one sample
            // can have many stored versions.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryBinary", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    // ChangeType is a non-null byte stored as smallint and appears only in the
                    // history tables. Nothing in this model limits which values it takes.
                    b.Property<byte>("ChangeType")
                        .HasColumnType("smallint")
                        .HasColumnName("change_type");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    // Key (instance_id, time, updated_time): for instance 7 at 10:15:30, versions
                    // stamped 10:20:00.123456 and 10:21:05.000001 are two rows, but two versions
                    // with the same microsecond stamp collide. There is no identity column, so
                    // writers supply all three parts.
                    b.HasKey("InstanceId", "Time", "UpdatedTime")
                        .HasName("pk_time_series_data_sample_history_binary");

                    b.ToTable("TimeSeriesDataSampleHistoryBinary", "em2s");
                });

            // Double counterpart of the binary history table, with the same three-part key.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryDouble", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<byte>("ChangeType")
                        .HasColumnType("smallint")
                        .HasColumnName("change_type");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "Time", "UpdatedTime")
                        .HasName("pk_time_series_data_sample_history_double");

                    b.ToTable("TimeSeriesDataSampleHistoryDouble", "em2s");
                });

            // Status records for binary samples: the same columns as the sample table, but with
            // Status moved into the key.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleStatusRecordBinary", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    // Status is listed third because it is the third key column here, whereas in
                    // the sample tables it is an ordinary column.
                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    // Key (instance_id, time, status): rows (7, 10:15:30, 2) and (7, 10:15:30, 3)
                    // can both exist, but a second row with status 2 for that instance and second
                    // cannot. Each status value therefore appears at most once per sample time.
                    b.HasKey("InstanceId", "Time", "Status")
                        .HasName("pk_time_series_data_sample_status_record_binary");

                    b.ToTable("TimeSeriesDataSampleStatusRecordBinary", "em2s");
                });

            // Double counterpart of the binary status-record table, with the same three-part key.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleStatusRecordDouble", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "Time", "Status")
                        .HasName("pk_time_series_data_sample_status_record_double");

                    b.ToTable("TimeSeriesDataSampleStatusRecordDouble", "em2s");
                });

            // Binary forecast header: an identity Id that forecast samples point to, plus the
            // instance and time the forecast belongs to.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastBinary", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    // InstanceId is a plain column here; this model declares no relationship from
                    // a forecast header to TimeSeriesInstance.
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.HasKey("Id")
                        .HasName("pk_time_series_forecast_binary");

                    // Unique (instance_id, time): instance 7 can have one binary forecast at
                    // 06:00:00, and a second insert for that pair fails. The double forecast table
                    // has its own index, so a double forecast for the same pair does not conflict
                    // with this one.
                    b.HasIndex("InstanceId", "Time")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesForecastBinary");

                    b.ToTable("TimeSeriesForecastBinary", "em2s");
                });

            // Binary forecast samples, shaped like the observed binary samples but tied to a
            // forecast header through ForecastId instead of to an instance.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleBinary", b =>
                {
                    b.Property<int>("ForecastId")
                        .HasColumnType("integer")
                        .HasColumnName("forecast_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    // Key (forecast_id, time): one sample per forecast per whole second, with Time
                    // rounded the same way as in the observed tables.
                    b.HasKey("ForecastId", "Time")
                        .HasName("pk_time_series_forecast_data_sample_binary");

                    b.ToTable("TimeSeriesForecastDataSampleBinary", "em2s");
                });

            // Double counterpart of the binary forecast samples, with the same key and cascade
            // from its header.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleDouble", b =>
                {
                    b.Property<int>("ForecastId")
                        .HasColumnType("integer")
                        .HasColumnName("forecast_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    b.HasKey("ForecastId", "Time")
                        .HasName("pk_time_series_forecast_data_sample_double");

                    b.ToTable("TimeSeriesForecastDataSampleDouble", "em2s");
                });

            // Binary forecast history is keyed by instance and forecast time rather than by
            // ForecastId, so its rows do not refer to a header row's Id.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryBinary", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    // ForecastTime is a second timestamp(0) column beside Time, and both round to
                    // whole seconds.
                    b.Property<DateTime>("ForecastTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("forecast_time");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<byte>("ChangeType")
                        .HasColumnType("smallint")
                        .HasColumnName("change_type");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    // Four-part key (instance_id, forecast_time, time, updated_time): for instance
                    // 7, forecast 06:00:00 and sample 09:00:00, each distinct microsecond update
                    // stamp adds one row.
                    b.HasKey("InstanceId", "ForecastTime", "Time", "UpdatedTime")
                        .HasName("pk_time_series_forecast_data_sample_history_binary");

                    b.ToTable("TimeSeriesForecastDataSampleHistoryBinary", "em2s");
                });

            // Double counterpart of the binary forecast history, with the same four-part key.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryDouble", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("ForecastTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("forecast_time");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<byte>("ChangeType")
                        .HasColumnType("smallint")
                        .HasColumnName("change_type");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "ForecastTime", "Time", "UpdatedTime")
                        .HasName("pk_time_series_forecast_data_sample_history_double");

                    b.ToTable("TimeSeriesForecastDataSampleHistoryDouble", "em2s");
                });

            // Status records for binary forecast samples, keyed like the observed status records
            // but through ForecastId.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleStatusRecordBinary", b =>
                {
                    b.Property<int>("ForecastId")
                        .HasColumnType("integer")
                        .HasColumnName("forecast_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    // Key (forecast_id, time, status): each status value appears at most once per
                    // forecast sample time. This model declares no relationship from this entity
                    // to the forecast header.
                    b.HasKey("ForecastId", "Time", "Status")
                        .HasName("pk_time_series_forecast_data_sample_status_record_binary");

                    b.ToTable("TimeSeriesForecastDataSampleStatusRecordBinary", "em2s");
                });

            // Double counterpart of the forecast status records, with the same three-part key.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleStatusRecordDouble", b =>
                {
                    b.Property<int>("ForecastId")
                        .HasColumnType("integer")
                        .HasColumnName("forecast_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    b.HasKey("ForecastId", "Time", "Status")
                        .HasName("pk_time_series_forecast_data_sample_status_record_double");

                    b.ToTable("TimeSeriesForecastDataSampleStatusRecordDouble", "em2s");
                });

            // Double forecast header, with the same identity key and unique (instance_id, time)
            // index as the binary header.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDouble", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.HasKey("Id")
                        .HasName("pk_time_series_forecast_double");

                    b.HasIndex("InstanceId", "Time")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesForecastDouble");

                    b.ToTable("TimeSeriesForecastDouble", "em2s");
                });

            // An instance ties a TimeSeriesId to a data container. Observed samples, their
            // history, forecast history and comment links all reference its Id.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("DataContainerId")
                        .HasColumnType("integer")
                        .HasColumnName("data_container_id");

                    // A nullable whole-second timestamp; null is a valid stored state for this
                    // column and for LockTime below.
                    b.Property<DateTime?>("LastComputeTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("last_compute_time");

                    b.Property<DateTime?>("LockTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("lock_time");

                    // This uuid column is non-null because Guid is a value type, and together with
                    // DataContainerId it must be unique.
                    b.Property<Guid>("TimeSeriesId")
                        .HasColumnType("uuid")
                        .HasColumnName("time_series_id");

                    b.HasKey("Id")
                        .HasName("pk_time_series_instance");

                    // Unique (data_container_id, time_series_id): a given TimeSeriesId appears at
                    // most once per container, so containers 1 and 2 may each hold one instance
                    // for it.
                    b.HasIndex("DataContainerId", "TimeSeriesId")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesInstance");

                    b.ToTable("TimeSeriesInstance", "em2s");
                });

            // Links instances to comments at a sample time and has no columns beyond the three
            // parts of its key.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstanceDataSampleComment", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<int>("CommentId")
                        .HasColumnType("integer")
                        .HasColumnName("comment_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    // Key (instance_id, comment_id, time): one comment can be linked to the same
                    // instance at many times and to many instances, but each triple only once.
                    b.HasKey("InstanceId", "CommentId", "Time")
                        .HasName("pk_time_series_instance_data_sample_comment");

                    // The key's index leads with instance_id, so it cannot serve a search by
                    // comment alone. This index on comment_id covers that lookup and the
                    // foreign-key check when a comment row is deleted.
                    b.HasIndex("CommentId")
                        .HasDatabaseName("ix_time_series_instance_data_sample_comment_comment_id");

                    b.ToTable("TimeSeriesInstanceDataSampleComment", "em2s");
                });

            // Relationships come in a second pass, after all entities exist. Each HasOne names its
            // target entity by string and pairs with the collection named in its WithMany.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleBinary", b =>
                {
                    // A required key with no OnDelete given, unlike the cascading keys on forecast
                    // samples and instances. Its constraint name is fixed explicitly here.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleBinaries")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleBinary_TimeSeriesInstance");

                    // Records Instance as the sample's reference navigation, the counterpart of
                    // the collection listed on the instance at the end.
                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleDouble", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleDoubles")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleDouble_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryBinary", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleHistoryBinaries")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleHistoryBinary_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryDouble", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleHistoryDoubles")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleHistoryDouble_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleBinary", b =>
                {
                    // OnDelete Cascade means that deleting a binary forecast header also removes
                    // its samples in the database. The constraint name is 62 characters, one under
                    // PostgreSQL's 63 limit.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastBinary", "ForecastBinary")
                        .WithMany("TimeSeriesForecastDataSampleBinaries")
                        .HasForeignKey("ForecastId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleBinary_TimeSeriesForecastBinary");

                    b.Navigation("ForecastBinary");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleDouble", b =>
                {
                    // The same cascade applies to the double forecast, and this constraint name is
                    // also 62 characters.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDouble", "Forecast")
                        .WithMany("TimeSeriesForecastDataSampleDoubles")
                        .HasForeignKey("ForecastId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleDouble_TimeSeriesForecastDouble");

                    b.Navigation("Forecast");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryBinary", b =>
                {
                    // Forecast history references the instance, not a forecast header.
                    // FK_TimeSeriesForecastDataSampleHistoryBinary_TimeSeriesInstance is exactly
                    // 63 characters, PostgreSQL's limit, so the server would cut any longer name
                    // for this key.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesForecastDataSampleHistoryBinaries")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryBinary_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryDouble", b =>
                {
                    // The double version's constraint name is also exactly 63 characters.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesForecastDataSampleHistoryDoubles")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryDouble_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", b =>
                {
                    // With cascade here, deleting a container removes its instances in the
                    // database. The keys from samples, history rows and comment links to the
                    // instance declare no OnDelete in this model.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataContainer", "DataContainer")
                        .WithMany("TimeSeriesInstances")
                        .HasForeignKey("DataContainerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesInstance_DataContainer");

                    b.Navigation("DataContainer");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstanceDataSampleComment", b =>
                {
                    // A link row needs both a comment and an instance. Neither of its two keys
                    // declares a delete behavior, unlike the container and forecast keys.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleComment", "Comment")
                        .WithMany("TimeSeriesInstanceDataSampleComments")
                        .HasForeignKey("CommentId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesInstanceDataSampleComment_DataSampleComment");

                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesInstanceDataSampleComments")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesInstanceDataSampleComment_TimeSeriesInstance");

                    b.Navigation("Comment");

                    b.Navigation("Instance");
                });

            // Inverse collection navigations come last, after both ends of every relationship
            // exist; each name matches a WithMany above.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleComment", b =>
                {
                    b.Navigation("TimeSeriesInstanceDataSampleComments");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataContainer", b =>
                {
                    b.Navigation("TimeSeriesInstances");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastBinary", b =>
                {
                    b.Navigation("TimeSeriesForecastDataSampleBinaries");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDouble", b =>
                {
                    b.Navigation("TimeSeriesForecastDataSampleDoubles");
                });

            // An instance has seven collections, one for each entity type whose foreign key points
            // at it. The forecast headers and the status-record tables are not among them.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", b =>
                {
                    b.Navigation("TimeSeriesDataSampleBinaries");

                    b.Navigation("TimeSeriesDataSampleDoubles");

                    b.Navigation("TimeSeriesDataSampleHistoryBinaries");

                    b.Navigation("TimeSeriesDataSampleHistoryDoubles");

                    b.Navigation("TimeSeriesForecastDataSampleHistoryBinaries");

                    b.Navigation("TimeSeriesForecastDataSampleHistoryDoubles");

                    b.Navigation("TimeSeriesInstanceDataSampleComments");
                });
#pragma warning restore 612, 618
        }
    }
}
