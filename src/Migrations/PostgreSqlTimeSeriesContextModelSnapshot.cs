/*
 * Records the complete PostgreSQL table layout of the time-series context for Entity Framework
 * Core migrations, which compare the model built here with the context's current model when a new
 * migration is added. BuildModel first sets model-wide annotations and identity generation. It
 * then declares each table's columns, keys and unique indexes in the em2s schema, and afterwards
 * wires the foreign keys between those tables. A final group of blocks re-opens principal entities
 * only to register the collection navigations named in the earlier WithMany calls. The tables fall
 * into families: scalar and binary samples, their history and status-record copies, forecasts with
 * their samples, and comments attached to instance samples.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    [DbContext(typeof(PostgreSqlTimeSeriesContext))]
    partial class PostgreSqlTimeSeriesContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Builds the model in three passes, and later passes depend on earlier ones. Entities with
        /// their columns and keys come first. Next come HasOne relationships, which refer to
        /// properties already declared (InstanceId, ForecastId, CommentId, DataContainerId). Last
        /// come navigations on the principal side. Entity types are named by string rather than by
        /// CLR type, so this model does not reference the entity classes directly.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // MaxIdentifierLength 63 matches PostgreSQL's identifier limit. Key, index and
            // constraint names that EF Core builds beyond that length are shortened by EF Core
            // instead of being cut off by the server.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Makes identity the value-generation strategy for integer keys marked
            // ValueGeneratedOnAdd, as GENERATED BY DEFAULT AS IDENTITY columns. By-default
            // identity still accepts an explicit id on insert without advancing its sequence. For
            // example, a row inserted with id 5 can later clash with a generated id 5.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Holds free-text comments with audit columns. A comment reaches samples only through
            // TimeSeriesInstanceDataSampleComment, so one comment row can be attached to several
            // instance and time pairs.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleComment", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    // Sets the identity strategy on this key column itself, matching the
                    // model-wide default set above.
                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    // IsRequired gives a NOT NULL column, and HasMaxLength(200) matches the
                    // varchar length. A 201-character value is rejected by PostgreSQL on insert
                    // rather than shortened.
                    b.Property<string>("CreatedBy")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("created_by");

                    // timestamp(6) keeps microseconds. DateTime ticks are 100 nanoseconds, so any
                    // sub-microsecond part of a value does not survive a save and reload.
                    b.Property<DateTime>("CreatedDateTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("created_date_time");

                    // text has no length limit, unlike the varchar columns beside it. It is still
                    // NOT NULL, so an empty string is accepted where null is not.
                    b.Property<string>("Message")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("message");

                    // Limited to 100 characters and NOT NULL. Inserting a comment therefore needs
                    // a type value of that length or shorter.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)")
                        .HasColumnName("type");

                    // Required like CreatedBy, so even a comment that has never been edited must
                    // supply an updater value when first inserted.
                    b.Property<string>("UpdatedBy")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("updated_by");

                    // Non-nullable DateTime maps to a NOT NULL column. An entity left at
                    // DateTime's default writes that default value rather than null.
                    b.Property<DateTime>("UpdatedDateTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_date_time");

                    // The primary key name is set explicitly instead of being left to EF Core's
                    // naming.
                    b.HasKey("Id")
                        .HasName("pk_data_sample_comment");

                    // Table names keep PascalCase while column names are snake_case. PostgreSQL
                    // folds unquoted identifiers to lower case, so raw SQL must quote the table,
                    // as in em2s."DataSampleComment". The em2s schema has to exist before these
                    // tables can be created.
                    b.ToTable("DataSampleComment", "em2s");
                });

            // Holds four independent on/off flags, one for each pairing of observed or forecast
            // with scalar or binary data. No relationship links this table to the others, and
            // nothing in the model limits it to a single row.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleHistorizationOption", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    // Non-nullable bool maps to a NOT NULL boolean column. A row saved without
                    // setting the flag stores false, the CLR default.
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

                    // A single identity key with no other index, so lookups by any flag scan the
                    // table.
                    b.HasKey("Id")
                        .HasName("pk_data_sample_historization_option");

                    b.ToTable("DataSampleHistorizationOption", "em2s");
                });

            // Id is declared as int? but maps to a NOT NULL identity column because it is the key.
            // A null Id on a new entity marks the value as unset, so the database assigns it.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataContainer", b =>
                {
                    b.Property<int?>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int?>("Id"));

                    // IsUnicode(false) does not change the PostgreSQL column type, which is
                    // character varying(200) either way. The 200-character limit is enforced on
                    // insert.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .IsUnicode(false)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("name");

                    b.HasKey("Id")
                        .HasName("pk_time_series_data_container");

                    // Unique index on Name. A second container named "Plant" fails with a unique
                    // violation even though its id differs. Under PostgreSQL's default
                    // deterministic collations, "Plant" and "plant" are distinct values and can
                    // both exist.
                    b.HasIndex("Name")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesDataContainer");

                    // Every table in this model goes into the em2s schema, and each table name
                    // matches its entity name without the PostgreSql prefix.
                    b.ToTable("TimeSeriesDataContainer", "em2s");
                });

            // Stores observed binary samples, one current row per instance and time. Updates to a
            // sample overwrite this row, and UpdatedTime records when that happened.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleBinary", b =>
                {
                    // Key column with no generation: the caller supplies the instance id, which
                    // must match a TimeSeriesInstance row through the foreign key declared further
                    // down.
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    // timestamp(0) keeps whole seconds, and PostgreSQL rounds rather than
                    // truncates. 12:00:00.6 is stored as 12:00:01. Samples at 12:00:00.2 and
                    // 12:00:00.4 both become 12:00:00 and collide on the primary key.
                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    // Nullable, unlike IsValid below, so this column can hold true, false or null.
                    // Code reading it has to handle all three states.
                    b.Property<bool?>("IsIgnored")
                        .HasColumnType("boolean")
                        .HasColumnName("is_ignored");

                    b.Property<bool>("IsValid")
                        .HasColumnType("boolean")
                        .HasColumnName("is_valid");

                    // byte properties map to smallint because PostgreSQL has no one-byte integer
                    // type. The column accepts -32768 to 32767, a wider range than the 0 to 255 a
                    // byte can hold.
                    b.Property<byte>("Quality")
                        .HasColumnType("smallint")
                        .HasColumnName("quality");

                    b.Property<byte>("Status")
                        .HasColumnType("smallint")
                        .HasColumnName("status");

                    // Nullable text with no length limit. IsUnicode(false) leaves the column type
                    // unchanged on PostgreSQL.
                    b.Property<string>("Tags")
                        .IsUnicode(false)
                        .HasColumnType("text")
                        .HasColumnName("tags");

                    // Kept at microsecond precision while Time keeps whole seconds. Several
                    // updates within the same sample second therefore keep distinct, ordered
                    // update times.
                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    // bytea without IsRequired, so Value may be null. A null array and an empty
                    // array are stored as different values.
                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    // Composite key ordered (instance_id, time). The primary-key index can serve a
                    // time-range scan for one instance, such as instance_id = 7 with time between
                    // two bounds.
                    b.HasKey("InstanceId", "Time")
                        .HasName("pk_time_series_data_sample_binary");

                    b.ToTable("TimeSeriesDataSampleBinary", "em2s");
                });

            // Scalar counterpart of the binary sample table, with the same key and metadata
            // columns. Only Value differs.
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

                    // Nullable double precision, so a row can carry quality, status and validity
                    // for a time with no number. PostgreSQL double precision is 64-bit IEEE 754,
                    // so NaN and infinities are stored as well.
                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    // Same (instance_id, time) key shape as the binary table, so one instance can
                    // have one binary and one scalar row for the same second.
                    b.HasKey("InstanceId", "Time")
                        .HasName("pk_time_series_data_sample_double");

                    b.ToTable("TimeSeriesDataSampleDouble", "em2s");
                });

            // Keeps versions of binary samples. UpdatedTime is added to (InstanceId, Time) in the
            // key, so one sample second can have many rows, one per update instant.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryBinary", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    // Part of the key at microsecond precision. Two versions of the same sample
                    // written with UpdatedTime equal to the microsecond, such as both
                    // 12:00:05.123456, collide.
                    b.Property<DateTime>("UpdatedTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("updated_time");

                    // Appears in the history tables only. Like Quality and Status, this byte is
                    // stored as smallint.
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

                    // With updated_time last in the key, rows for one (instance, time) pair sit
                    // together in the index in update order. That layout suits reading one
                    // sample's full history.
                    b.HasKey("InstanceId", "Time", "UpdatedTime")
                        .HasName("pk_time_series_data_sample_history_binary");

                    b.ToTable("TimeSeriesDataSampleHistoryBinary", "em2s");
                });

            // Same columns and key as the binary history table, with a nullable double precision
            // Value in place of bytea.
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

                    // Three-column key (instance_id, time, updated_time), the same as the binary
                    // history table.
                    b.HasKey("InstanceId", "Time", "UpdatedTime")
                        .HasName("pk_time_series_data_sample_history_double");

                    b.ToTable("TimeSeriesDataSampleHistoryDouble", "em2s");
                });

            // Status-record rows for binary samples. The key (InstanceId, Time, Status) lets the
            // same instance and second hold several rows if each status differs. For example, (7,
            // 12:00:00, 1) and (7, 12:00:00, 2) both fit. No relationship to TimeSeriesInstance is
            // declared for this table.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleStatusRecordBinary", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    // Declared before the other payload columns because it belongs to the key. As
                    // a key column it is NOT NULL, unlike IsIgnored.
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

                    // A repeated (instance, time, status) triple is rejected. Recording the same
                    // status again for a second must update the existing row.
                    b.HasKey("InstanceId", "Time", "Status")
                        .HasName("pk_time_series_data_sample_status_record_binary");

                    b.ToTable("TimeSeriesDataSampleStatusRecordBinary", "em2s");
                });

            // Scalar counterpart of the binary status-record table, with the same three-column key
            // and no declared relationship.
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

            // A binary forecast header with its own identity Id. Rows in
            // TimeSeriesForecastDataSampleBinary point at this Id rather than at the instance
            // directly.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastBinary", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    // The forecast's own whole-second time, separate from the Time column of each
                    // sample the forecast contains. It rounds the same way as sample times.
                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.HasKey("Id")
                        .HasName("pk_time_series_forecast_binary");

                    // Unique on (InstanceId, Time): at most one binary forecast per instance per
                    // second. Storing a forecast again for the same pair must reuse the existing
                    // Id. The surrogate Id keeps each sample row's key to two columns.
                    b.HasIndex("InstanceId", "Time")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesForecastBinary");

                    b.ToTable("TimeSeriesForecastBinary", "em2s");
                });

            // Samples belonging to one binary forecast, keyed by (ForecastId, Time). Deleting the
            // forecast row removes them through the cascading foreign key declared further down.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleBinary", b =>
                {
                    // References the forecast header's generated Id, so the header must be saved
                    // and its Id known before its samples are inserted.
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

                    // One row per forecast and second. The same sample time may appear once in
                    // each of several forecasts of one instance.
                    b.HasKey("ForecastId", "Time")
                        .HasName("pk_time_series_forecast_data_sample_binary");

                    b.ToTable("TimeSeriesForecastDataSampleBinary", "em2s");
                });

            // Scalar counterpart of the binary forecast sample table, tied to
            // TimeSeriesForecastDouble through ForecastId.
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

            // Forecast history rows are keyed by InstanceId and ForecastTime instead of
            // ForecastId. A history row therefore references no forecast row and is unaffected
            // when a forecast and its samples are deleted.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryBinary", b =>
                {
                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    // Whole-second time of the forecast a history row belongs to. It pairs with
                    // the forecast header's Time by value, not through a foreign key.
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

                    // Four-column key. For example, instance 7 with a forecast at 06:00:00, a
                    // sample at 09:00:00, and changes at 06:10:00.000001 and 06:20:00.5 gives two
                    // rows that differ only in updated_time.
                    b.HasKey("InstanceId", "ForecastTime", "Time", "UpdatedTime")
                        .HasName("pk_time_series_forecast_data_sample_history_binary");

                    b.ToTable("TimeSeriesForecastDataSampleHistoryBinary", "em2s");
                });

            // Scalar counterpart of the binary forecast history table, with the same four-column
            // key.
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

            // Status records per forecast sample, keyed (ForecastId, Time, Status). No
            // relationship is declared, so forecast_id is not checked against
            // TimeSeriesForecastBinary and these rows are not part of the forecast cascade.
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

                    // Several statuses may be recorded for one forecast second, but each
                    // (forecast, time, status) triple only once.
                    b.HasKey("ForecastId", "Time", "Status")
                        .HasName("pk_time_series_forecast_data_sample_status_record_binary");

                    b.ToTable("TimeSeriesForecastDataSampleStatusRecordBinary", "em2s");
                });

            // Scalar counterpart of the forecast status-record table, with the same key and no
            // declared relationship.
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

            // Scalar forecast header, laid out like TimeSeriesForecastBinary but with separate
            // identity values. A binary forecast and a double forecast can therefore have the same
            // Id.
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

                    // One scalar forecast per instance and second. This index is independent of
                    // the binary one, so both kinds can exist for the same pair.
                    b.HasIndex("InstanceId", "Time")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesForecastDouble");

                    b.ToTable("TimeSeriesForecastDouble", "em2s");
                });

            // Links a series identified by a uuid to a data container. It also supplies the
            // integer Id that the sample, history and comment tables use as instance_id.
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

                    // Nullable whole-second timestamps, where null means no value has been
                    // recorded yet. Like Time, they round to the nearest second when saved.
                    b.Property<DateTime?>("LastComputeTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("last_compute_time");

                    b.Property<DateTime?>("LockTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("lock_time");

                    // Stored as PostgreSQL uuid, so a Guid round-trips unchanged.
                    b.Property<Guid>("TimeSeriesId")
                        .HasColumnType("uuid")
                        .HasColumnName("time_series_id");

                    b.HasKey("Id")
                        .HasName("pk_time_series_instance");

                    // Unique on (DataContainerId, TimeSeriesId). The same uuid may be registered
                    // in containers 1 and 2, but only once in each. A second insert of container 1
                    // with that uuid fails.
                    b.HasIndex("DataContainerId", "TimeSeriesId")
                        .IsUnique()
                        .HasDatabaseName("UQ_TimeSeriesInstance");

                    b.ToTable("TimeSeriesInstance", "em2s");
                });

            // Attaches comments to samples by (InstanceId, Time) without referencing a sample row.
            // A comment link can therefore exist for a time that has no sample in any table.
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

                    // The key lets several comments sit on one sample and one comment sit on
                    // several times of an instance. The same comment cannot be attached twice to
                    // the same instance and time.
                    b.HasKey("InstanceId", "CommentId", "Time")
                        .HasName("pk_time_series_instance_data_sample_comment");

                    // The primary key starts with instance_id, so it cannot serve lookups by
                    // comment alone. This non-unique index covers finding every sample a comment
                    // is attached to and checking references to a comment.
                    b.HasIndex("CommentId")
                        .HasDatabaseName("ix_time_series_instance_data_sample_comment_comment_id");

                    b.ToTable("TimeSeriesInstanceDataSampleComment", "em2s");
                });

            // Relationships start here, and each block re-opens an entity declared above.
            // instance_id must match an existing TimeSeriesInstance id, so a sample can only be
            // inserted once its instance exists. No OnDelete is set on this link, unlike the
            // container and forecast links below.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleBinary", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleBinaries")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleBinary_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleDouble", b =>
                {
                    // Same required instance link for scalar samples, with its own collection name
                    // on the instance side.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleDoubles")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleDouble_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryBinary", b =>
                {
                    // History rows need an existing instance just as current samples do.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleHistoryBinaries")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleHistoryBinary_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryDouble", b =>
                {
                    // Required instance link for scalar history rows, with no OnDelete set.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleHistoryDoubles")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesDataSampleHistoryDouble_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleBinary", b =>
                {
                    // Cascade: deleting a binary forecast makes PostgreSQL delete all its rows in
                    // TimeSeriesForecastDataSampleBinary. The navigation on this side is named
                    // ForecastBinary.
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
                    // The same cascade for scalar forecasts. Here the navigation is named Forecast
                    // rather than ForecastDouble, so code written against the binary entity cannot
                    // be reused without renaming.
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
                    // Forecast history rows link to the instance, not to a forecast, so they
                    // depend only on the instance existing.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesForecastDataSampleHistoryBinaries")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryBinary_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryDouble", b =>
                {
                    // Scalar forecast history follows the same instance-only link as the binary
                    // one.
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesForecastDataSampleHistoryDoubles")
                        .HasForeignKey("InstanceId")
                        .IsRequired()
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryDouble_TimeSeriesInstance");

                    b.Navigation("Instance");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", b =>
                {
                    // Cascade from container to instance: deleting a container makes PostgreSQL
                    // delete every instance in it.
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
                    // A comment link needs both an existing comment and an existing instance. The
                    // CommentId index declared above also serves lookups for this constraint.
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

                    // Both navigations are registered, so a link row can reach its comment and its
                    // instance.
                    b.Navigation("Comment");

                    b.Navigation("Instance");
                });

            // Re-opens a principal entity only to register the collection navigation named in a
            // WithMany call above, completing that two-way relationship.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleComment", b =>
                {
                    b.Navigation("TimeSeriesInstanceDataSampleComments");
                });

            // A container's collection of instances, the principal side of the cascading link
            // declared above.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataContainer", b =>
                {
                    b.Navigation("TimeSeriesInstances");
                });

            // The principal side of the cascade to binary forecast samples.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastBinary", b =>
                {
                    b.Navigation("TimeSeriesForecastDataSampleBinaries");
                });

            // The principal side of the cascade to scalar forecast samples.
            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDouble", b =>
                {
                    b.Navigation("TimeSeriesForecastDataSampleDoubles");
                });

            // An instance is the principal for seven collections: current samples, history and
            // forecast history in both value kinds, plus comment links. The status-record and
            // forecast header tables are not among them.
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
