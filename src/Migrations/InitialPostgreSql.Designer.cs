using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;

#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    [DbContext(typeof(PostgreSqlTimeSeriesContext))]
    [Migration("20230503101354_InitialPostgreSql")]
    partial class InitialPostgreSql
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn)
                .HasAnnotation("ProductVersion", "3.1.22")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleComment", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<string>("CreatedBy")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("created_by");

                    b.Property<DateTime>("CreatedDateTime")
                        .HasColumnType("timestamp(6) without time zone")
                        .HasColumnName("created_date_time");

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

                    b.HasKey("Id")
                        .HasName("pk_data_sample_comments");

                    b.ToTable("DataSampleComment");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataContainer", b =>
                {
                    b.Property<int?>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .IsUnicode(false)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("name");

                    b.HasKey("Id")
                        .HasName("pk_time_series_data_containers");

                    b.HasIndex("Name")
                        .IsUnique()
                        .HasName("UQ_TimeSeriesDataContainer");

                    b.ToTable("TimeSeriesDataContainer");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleBinary", b =>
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

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "Time")
                        .HasName("pk_time_series_data_sample_binaries");

                    b.ToTable("TimeSeriesDataSampleBinary");
                });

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

                    b.Property<double?>("Value")
                        .HasColumnType("double precision")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "Time")
                        .HasName("pk_time_series_data_sample_doubles");

                    b.ToTable("TimeSeriesDataSampleDouble");
                });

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

                    b.HasKey("InstanceId", "Time", "UpdatedTime")
                        .HasName("pk_time_series_data_sample_history_binaries");

                    b.ToTable("TimeSeriesDataSampleHistoryBinary");
                });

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
                        .HasName("pk_time_series_data_sample_history_doubles");

                    b.ToTable("TimeSeriesDataSampleHistoryDouble");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleStatusRecordBinary", b =>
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

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "Time", "Status")
                        .HasName("pk_time_series_data_sample_status_record_binaries");

                    b.ToTable("TimeSeriesDataSampleStatusRecordBinary");
                });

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
                        .HasName("pk_time_series_data_sample_status_record_doubles");

                    b.ToTable("TimeSeriesDataSampleStatusRecordDouble");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastBinary", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.HasKey("Id")
                        .HasName("pk_time_series_forecast_binaries");

                    b.HasIndex("InstanceId", "Time")
                        .IsUnique()
                        .HasName("UQ_TimeSeriesForecastBinary");

                    b.ToTable("TimeSeriesForecastBinary");
                });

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

                    b.HasKey("ForecastId", "Time")
                        .HasName("pk_time_series_forecast_data_sample_binaries");

                    b.ToTable("TimeSeriesForecastDataSampleBinary");
                });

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
                        .HasName("pk_time_series_forecast_data_sample_doubles");

                    b.ToTable("TimeSeriesForecastDataSampleDouble");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryBinary", b =>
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

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea")
                        .HasColumnName("value");

                    b.HasKey("InstanceId", "ForecastTime", "Time", "UpdatedTime")
                        .HasName("pk_time_series_forecast_data_sample_history_binaries");

                    b.ToTable("TimeSeriesForecastDataSampleHistoryBinary");
                });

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
                        .HasName("pk_time_series_forecast_data_sample_history_doubles");

                    b.ToTable("TimeSeriesForecastDataSampleHistoryDouble");
                });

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

                    b.HasKey("ForecastId", "Time", "Status")
                        .HasName("pk_time_series_forecast_data_sample_status_record_binaries");

                    b.ToTable("TimeSeriesForecastDataSampleStatusRecordBinary");
                });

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
                        .HasName("pk_time_series_forecast_data_sample_status_record_doubles");

                    b.ToTable("TimeSeriesForecastDataSampleStatusRecordDouble");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDouble", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<int>("InstanceId")
                        .HasColumnType("integer")
                        .HasColumnName("instance_id");

                    b.Property<DateTime>("Time")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("time");

                    b.HasKey("Id")
                        .HasName("pk_time_series_forecast_doubles");

                    b.HasIndex("InstanceId", "Time")
                        .IsUnique()
                        .HasName("UQ_TimeSeriesForecastDouble");

                    b.ToTable("TimeSeriesForecastDouble");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id")
                        .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                    b.Property<int>("DataContainerId")
                        .HasColumnType("integer")
                        .HasColumnName("data_container_id");

                    b.Property<DateTime?>("LastComputeTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("last_compute_time");

                    b.Property<DateTime?>("LockTime")
                        .HasColumnType("timestamp(0) without time zone")
                        .HasColumnName("lock_time");

                    b.Property<Guid>("TimeSeriesId")
                        .HasColumnType("uuid")
                        .HasColumnName("time_series_id");

                    b.HasKey("Id")
                        .HasName("pk_time_series_instances");

                    b.HasIndex("DataContainerId", "TimeSeriesId")
                        .IsUnique()
                        .HasName("UQ_TimeSeriesInstance");

                    b.ToTable("TimeSeriesInstance");
                });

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

                    b.HasKey("InstanceId", "CommentId", "Time")
                        .HasName("pk_time_series_instance_data_sample_comments");

                    b.HasIndex("CommentId")
                        .HasName("ix_time_series_instance_data_sample_comments_comment_id");

                    b.ToTable("TimeSeriesInstanceDataSampleComment");
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleBinary", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleBinaries")
                        .HasForeignKey("InstanceId")
                        .HasConstraintName("FK_TimeSeriesDataSampleBinary_TimeSeriesInstance")
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleDouble", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleDoubles")
                        .HasForeignKey("InstanceId")
                        .HasConstraintName("FK_TimeSeriesDataSampleDouble_TimeSeriesInstance")
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryBinary", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleHistoryBinaries")
                        .HasForeignKey("InstanceId")
                        .HasConstraintName("FK_TimeSeriesDataSampleHistoryBinary_TimeSeriesInstance")
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataSampleHistoryDouble", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesDataSampleHistoryDoubles")
                        .HasForeignKey("InstanceId")
                        .HasConstraintName("FK_TimeSeriesDataSampleHistoryDouble_TimeSeriesInstance")
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleBinary", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastBinary", "ForecastBinary")
                        .WithMany("TimeSeriesForecastDataSampleBinaries")
                        .HasForeignKey("ForecastId")
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleBinary_TimeSeriesForecastBinary")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleDouble", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDouble", "Forecast")
                        .WithMany("TimeSeriesForecastDataSampleDoubles")
                        .HasForeignKey("ForecastId")
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleDouble_TimeSeriesForecastDouble")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryBinary", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesForecastDataSampleHistoryBinaries")
                        .HasForeignKey("InstanceId")
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryBinary_TimeSeriesInstance")
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesForecastDataSampleHistoryDouble", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesForecastDataSampleHistoryDoubles")
                        .HasForeignKey("InstanceId")
                        .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryDouble_TimeSeriesInstance")
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesDataContainer", "DataContainer")
                        .WithMany("TimeSeriesInstances")
                        .HasForeignKey("DataContainerId")
                        .HasConstraintName("FK_TimeSeriesInstance_DataContainer")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstanceDataSampleComment", b =>
                {
                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlDataSampleComment", "Comment")
                        .WithMany("TimeSeriesInstanceDataSampleComments")
                        .HasForeignKey("CommentId")
                        .HasConstraintName("FK_TimeSeriesInstanceDataSampleComment_DataSampleComment")
                        .IsRequired();

                    b.HasOne("Lordetro.Em2s.TimeSeries.PostgreSql.Models.PostgreSqlTimeSeriesInstance", "Instance")
                        .WithMany("TimeSeriesInstanceDataSampleComments")
                        .HasForeignKey("InstanceId")
                        .HasConstraintName("FK_TimeSeriesInstanceDataSampleComment_TimeSeriesInstance")
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
