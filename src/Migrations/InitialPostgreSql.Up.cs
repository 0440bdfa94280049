/*
 * Creates the PostgreSQL schema for a time-series store in one pass. The steps run in this order:
 * a comment table, a data-container table, observed-sample tables, forecast tables, an instance
 * table, a link table between instances and comments, then unique and lookup indexes, one more
 * table of flags, and finally a raw SQL statement. Each sample family comes as a pair: a binary
 * variant holding bytea and a double variant holding double precision, which otherwise share the
 * same columns and key shape. Table order matters only where a foreign key is declared.
 * TimeSeriesDataContainer must precede TimeSeriesInstance, and DataSampleComment and
 * TimeSeriesInstance must precede the link table.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    public partial class InitialPostgreSql : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Holds the comment bodies; the link table further down attaches a comment id to an
            // instance and a sample time. id is an identity generated by default: an insert that
            // omits it gets the next sequence value, while an explicit id is accepted without
            // advancing the sequence. Every column is NOT NULL. created_by and updated_by are
            // capped at 200 characters and type at 100. The audit timestamps use precision 6
            // (microseconds), unlike the whole-second sample times elsewhere.
            migrationBuilder.CreateTable(
                name: "DataSampleComment",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    message = table.Column<string>(type: "text", nullable: false),
                    created_date_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false),
                    updated_date_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false),
                    type = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    created_by = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    updated_by = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    // The link table's foreign key points at this id column, so this table and its
                    // key must exist before that table is created, which the statement order
                    // ensures.
                    table.PrimaryKey("pk_data_sample_comments", x => x.id);
                });

            // Containers group instances under a name of up to 200 characters. Uniqueness of name
            // is not part of this call; it comes from the UQ_TimeSeriesDataContainer index created
            // after all tables.
            migrationBuilder.CreateTable(
                name: "TimeSeriesDataContainer",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    name = table.Column<string>(type: "character varying(200)", unicode: false, maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    // This id is the target of the cascading foreign key from
                    // TimeSeriesInstance.data_container_id.
                    table.PrimaryKey("pk_time_series_data_containers", x => x.id);
                });

            // One row per instance and sample time holds the current binary value. time is
            // timestamp(0), so PostgreSQL rounds fractional seconds on storage: 10:00:00.4 becomes
            // 10:00:00 and 10:00:00.6 becomes 10:00:01. Two writes for one instance that round to
            // the same second therefore hit the same key. value and tags may be NULL. quality and
            // status are C# bytes stored as smallint, whose range covers 0 to 255. is_ignored may
            // be NULL, while is_valid is required.
            migrationBuilder.CreateTable(
                name: "TimeSeriesDataSampleBinary",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<byte[]>(type: "bytea", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key makes (instance_id, time) unique, so a plain insert for an
                    // existing pair fails with a key violation. This call declares only the
                    // primary key; instance_id has no foreign key in this method.
                    table.PrimaryKey("pk_time_series_data_sample_binaries", x => new { x.instance_id, x.time });
                });

            // Matches the binary table column for column except value, which is a nullable double
            // precision. Numeric and binary samples for one instance therefore live in separate
            // tables with the same key shape.
            migrationBuilder.CreateTable(
                name: "TimeSeriesDataSampleDouble",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<double>(type: "double precision", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Same (instance_id, time) key as the binary table. Since each key applies per
                    // table, both tables can hold a row for the same instance and second without
                    // conflict.
                    table.PrimaryKey("pk_time_series_data_sample_doubles", x => new { x.instance_id, x.time });
                });

            // Stores past versions of binary samples: it repeats every sample column and adds
            // change_type, a byte stored as smallint. This method only defines the storage and
            // copies no rows into it.
            migrationBuilder.CreateTable(
                name: "TimeSeriesDataSampleHistoryBinary",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<byte[]>(type: "bytea", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false),
                    change_type = table.Column<byte>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    // Adding updated_time to the key lets one sample (instance_id, time) keep many
                    // versions, one per update instant at microsecond precision. For example,
                    // updates at 12:00:00.000001 and 12:00:00.000002 to the 10:00:00 sample form
                    // two rows. Two versions stamped with the same microsecond collide.
                    table.PrimaryKey("pk_time_series_data_sample_history_binaries", x => new { x.instance_id, x.time, x.updated_time });
                });

            // Double-valued counterpart of the binary history table, with the same columns apart
            // from value.
            migrationBuilder.CreateTable(
                name: "TimeSeriesDataSampleHistoryDouble",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<double>(type: "double precision", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false),
                    change_type = table.Column<byte>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    // Same three-part key as the binary history, so versions of one sample differ
                    // only by updated_time.
                    table.PrimaryKey("pk_time_series_data_sample_history_doubles", x => new { x.instance_id, x.time, x.updated_time });
                });

            // Status-record tables keep the same columns as the current-value tables but allow
            // several rows per sample time.
            migrationBuilder.CreateTable(
                name: "TimeSeriesDataSampleStatusRecordBinary",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<byte[]>(type: "bytea", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Because status is part of the key, (instance_id, time, status) is unique. An
                    // instance can hold a status 1 row and a status 2 row for 10:00:00 side by
                    // side, but not two status 1 rows. Changing a row's status therefore changes
                    // its key.
                    table.PrimaryKey("pk_time_series_data_sample_status_record_binaries", x => new { x.instance_id, x.time, x.status });
                });

            // Double-valued twin of the binary status-record table.
            migrationBuilder.CreateTable(
                name: "TimeSeriesDataSampleStatusRecordDouble",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<double>(type: "double precision", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Key is (instance_id, time, status), as in the binary variant.
                    table.PrimaryKey("pk_time_series_data_sample_status_record_doubles", x => new { x.instance_id, x.time, x.status });
                });

            // Header row for one binary forecast: an identity id plus the instance and time the
            // forecast belongs to. Its samples refer to it through forecast_id instead of
            // repeating instance and time.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastBinary",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Forecast sample rows carry this id in forecast_id. The pair (instance_id,
                    // time) is made unique separately by UQ_TimeSeriesForecastBinary.
                    table.PrimaryKey("pk_time_series_forecast_binaries", x => x.id);
                });

            // Samples of a binary forecast, keyed by the forecast id and the sample's own
            // whole-second time.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastDataSampleBinary",
                columns: table => new
                {
                    forecast_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<byte[]>(type: "bytea", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Within one forecast each time may appear once; the same time under another
                    // forecast id is a separate row. This call declares no foreign key to
                    // TimeSeriesForecastBinary.
                    table.PrimaryKey("pk_time_series_forecast_data_sample_binaries", x => new { x.forecast_id, x.time });
                });

            // Double forecast samples, with the same layout as the binary forecast samples apart
            // from value.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastDataSampleDouble",
                columns: table => new
                {
                    forecast_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<double>(type: "double precision", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Key (forecast_id, time) gives one value per forecast and time.
                    table.PrimaryKey("pk_time_series_forecast_data_sample_doubles", x => new { x.forecast_id, x.time });
                });

            // Forecast sample history is keyed by instance_id and forecast_time rather than by
            // forecast_id. forecast_time and time are whole seconds, and updated_time is in
            // microseconds.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastDataSampleHistoryBinary",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    forecast_time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false),
                    value = table.Column<byte[]>(type: "bytea", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    change_type = table.Column<byte>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    // Four-part key: one row per instance, forecast time, sample time and update
                    // instant. For example, the 14:00:00 sample of the forecast at 12:00:00 for
                    // instance 7, updated twice, gives two rows that differ only in updated_time.
                    table.PrimaryKey("pk_time_series_forecast_data_sample_history_binaries", x => new { x.instance_id, x.forecast_time, x.time, x.updated_time });
                });

            // Double-valued twin of the forecast history table.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastDataSampleHistoryDouble",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    forecast_time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false),
                    value = table.Column<double>(type: "double precision", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    change_type = table.Column<byte>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    // Same four-part key as the binary variant.
                    table.PrimaryKey("pk_time_series_forecast_data_sample_history_doubles", x => new { x.instance_id, x.forecast_time, x.time, x.updated_time });
                });

            // Status records for binary forecast samples, laid out like the observed status-record
            // tables but keyed by forecast_id.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastDataSampleStatusRecordBinary",
                columns: table => new
                {
                    forecast_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<byte[]>(type: "bytea", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // (forecast_id, time, status) is unique, so each forecast time may carry one
                    // row per distinct status.
                    table.PrimaryKey("pk_time_series_forecast_data_sample_status_record_binaries", x => new { x.forecast_id, x.time, x.status });
                });

            // Double-valued twin of the forecast status-record table.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastDataSampleStatusRecordDouble",
                columns: table => new
                {
                    forecast_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false),
                    value = table.Column<double>(type: "double precision", nullable: true),
                    quality = table.Column<byte>(type: "smallint", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    tags = table.Column<string>(type: "text", unicode: false, nullable: true),
                    is_ignored = table.Column<bool>(type: "boolean", nullable: true),
                    is_valid = table.Column<bool>(type: "boolean", nullable: false),
                    updated_time = table.Column<System.DateTime>(type: "timestamp(6) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Same three-part key as the binary variant.
                    table.PrimaryKey("pk_time_series_forecast_data_sample_status_record_doubles", x => new { x.forecast_id, x.time, x.status });
                });

            // Header for a double forecast. TimeSeriesForecastDataSampleDouble.forecast_id holds
            // this id, and UQ_TimeSeriesForecastDouble later makes (instance_id, time) unique.
            migrationBuilder.CreateTable(
                name: "TimeSeriesForecastDouble",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_time_series_forecast_doubles", x => x.id);
                });

            // An instance binds a time-series Guid to one data container and gets an integer
            // identity id. last_compute_time and lock_time are nullable whole-second timestamps,
            // so a row can be created without either value.
            migrationBuilder.CreateTable(
                name: "TimeSeriesInstance",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    data_container_id = table.Column<int>(type: "integer", nullable: false),
                    time_series_id = table.Column<System.Guid>(type: "uuid", nullable: false),
                    last_compute_time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: true),
                    lock_time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Single-column identity key; it is the principal column for the comment link
                    // table's instance foreign key.
                    table.PrimaryKey("pk_time_series_instances", x => x.id);
                    // With cascade, deleting a container deletes its instance rows in the same
                    // statement. TimeSeriesDataContainer must already exist for this reference,
                    // which is why it is created earlier. The comment link table uses the default
                    // no-action rule toward instances, so deleting a container whose instances are
                    // still linked to comments fails.
                    table.ForeignKey(
                        name: "FK_TimeSeriesInstance_DataContainer",
                        column: x => x.data_container_id,
                        principalTable: "TimeSeriesDataContainer",
                        principalColumn: "id",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // Many-to-many link between instances and comments, qualified by sample time: each row
            // attaches comment comment_id to the sample of instance_id at time.
            migrationBuilder.CreateTable(
                name: "TimeSeriesInstanceDataSampleComment",
                columns: table => new
                {
                    instance_id = table.Column<int>(type: "integer", nullable: false),
                    comment_id = table.Column<int>(type: "integer", nullable: false),
                    time = table.Column<System.DateTime>(type: "timestamp(0) without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The three-part key allows one comment on many samples and many comments on
                    // one sample. It does not allow the same comment twice on the same instance
                    // and time.
                    table.PrimaryKey("pk_time_series_instance_data_sample_comments", x => new { x.instance_id, x.comment_id, x.time });
                    // No onDelete is given, so the default no-action rule applies: deleting a
                    // DataSampleComment that is still referenced here raises an error instead of
                    // removing the links.
                    table.ForeignKey(
                        name: "FK_TimeSeriesInstanceDataSampleComment_DataSampleComment",
                        column: x => x.comment_id,
                        principalTable: "DataSampleComment",
                        principalColumn: "id");
                    // The same default rule applies toward TimeSeriesInstance, so links must be
                    // deleted before their instance. Both principal tables are created above,
                    // which this reference requires.
                    table.ForeignKey(
                        name: "FK_TimeSeriesInstanceDataSampleComment_TimeSeriesInstance",
                        column: x => x.instance_id,
                        principalTable: "TimeSeriesInstance",
                        principalColumn: "id");
                });

            // Enforces one container per name; inserting a second row with an existing name fails.
            migrationBuilder.CreateIndex(
                name: "UQ_TimeSeriesDataContainer",
                table: "TimeSeriesDataContainer",
                column: "name",
                unique: true);

            // Allows at most one binary forecast header per instance and time. A forecast can then
            // be found by (instance_id, time), and its samples by its id.
            migrationBuilder.CreateIndex(
                name: "UQ_TimeSeriesForecastBinary",
                table: "TimeSeriesForecastBinary",
                columns: new[] { "instance_id", "time" },
                unique: true);

            // Same rule for double forecasts. The binary and double header tables are independent,
            // so each may hold a forecast for the same instance and time.
            migrationBuilder.CreateIndex(
                name: "UQ_TimeSeriesForecastDouble",
                table: "TimeSeriesForecastDouble",
                columns: new[] { "instance_id", "time" },
                unique: true);

            // A time-series Guid may occur once per container but in several containers.
            // data_container_id leads the index, so it also serves lookups of a container's
            // instances and the cascade delete from containers.
            migrationBuilder.CreateIndex(
                name: "UQ_TimeSeriesInstance",
                table: "TimeSeriesInstance",
                columns: new[] { "data_container_id", "time_series_id" },
                unique: true);

            // The link table's key begins with instance_id, so it does not help searches by
            // comment_id alone. This index covers those searches, including the check run when a
            // comment is deleted.
            migrationBuilder.CreateIndex(
                name: "ix_time_series_instance_data_sample_comments_comment_id",
                table: "TimeSeriesInstanceDataSampleComment",
                column: "comment_id");

            // Holds four required boolean flags, one each for observed and forecast, scalar and
            // binary data. Nothing in this method inserts a row, so the table starts empty.
            migrationBuilder.CreateTable(
                name: "DataSampleHistorizationOption",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    enable_for_observed_scalar_data = table.Column<bool>(type: "boolean", nullable: false),
                    enable_for_forecast_scalar_data = table.Column<bool>(type: "boolean", nullable: false),
                    enable_for_observed_binary_data = table.Column<bool>(type: "boolean", nullable: false),
                    enable_for_forecast_binary_data = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_data_sample_historization_option", x => x.id);
                });

            // The string returned by Programmability.Constraints.AddConstraint is executed as SQL.
            // Running it last means it can refer to any table, column or index created above.
            migrationBuilder.Sql(Programmability.Constraints.AddConstraint());
        }
    }
}
