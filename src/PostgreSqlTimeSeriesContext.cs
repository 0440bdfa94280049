/*
 * Maps the time-series model onto PostgreSQL tables in the "em2s" schema through Entity Framework
 * Core, so callers query and save through the DbSet properties and OnModelCreating supplies the
 * table names, keys, unique indexes, column types and foreign keys. Sample tables are keyed by
 * instance or forecast plus sample time. History tables add UpdatedTime to the key so each
 * revision gets its own row, and status-record tables add Status. Sample times are stored to whole
 * seconds and update times to microseconds, in columns that keep no time zone.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

public class PostgreSqlTimeSeriesContext : DbContext
{
    /// <summary>
    /// Takes typed options and overrides no OnConfiguring, so the provider and connection string
    /// must come from whoever builds the options, typically through dependency injection.
    /// </summary>
    public PostgreSqlTimeSeriesContext(DbContextOptions<PostgreSqlTimeSeriesContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// EF Core assigns these settable DbSet properties when the context is constructed; each one
    /// only starts queries or tracks entities and holds no rows itself.
    /// </summary>
    public virtual DbSet<PostgreSqlDataSampleComment> DataSampleComments { get; set; }
    /// <summary>
    /// Unlike its neighbours, this set is an expression-bodied call to Set, so every read returns
    /// the context's set for the entity rather than a stored property value; queries through either
    /// form behave the same.
    /// </summary>
    public virtual DbSet<PostgreSqlTimeSeriesDataContainer> TimeSeriesDataContainers => Set<PostgreSqlTimeSeriesDataContainer>();
    public virtual DbSet<PostgreSqlTimeSeriesDataSampleBinary> TimeSeriesDataSampleBinaries { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesDataSampleDouble> TimeSeriesDataSampleDoubles { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesDataSampleHistoryBinary> TimeSeriesDataSampleHistoryBinaries { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesDataSampleHistoryDouble> TimeSeriesDataSampleHistoryDoubles { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesDataSampleStatusRecordBinary> TimeSeriesDataSampleStatusRecordBinaries { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesDataSampleStatusRecordDouble> TimeSeriesDataSampleStatusRecordDoubles { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastBinary> TimeSeriesForecastBinaries { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastDataSampleBinary> TimeSeriesForecastDataSampleBinaries { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastDataSampleDouble> TimeSeriesForecastDataSampleDoubles { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastDataSampleHistoryBinary> TimeSeriesForecastDataSampleHistoryBinaries { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastDataSampleHistoryDouble> TimeSeriesForecastDataSampleHistoryDoubles { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastDataSampleStatusRecordBinary> TimeSeriesForecastDataSampleStatusRecordBinaries { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastDataSampleStatusRecordDouble> TimeSeriesForecastDataSampleStatusRecordDoubles { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesForecastDouble> TimeSeriesForecastDoubles { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesInstance> TimeSeriesInstances { get; set; }

    public virtual DbSet<PostgreSqlDataSampleHistorizationOption> DataSampleHistorizationOptions { get; set; }

    public virtual DbSet<PostgreSqlTimeSeriesInstanceDataSampleComment> TimeSeriesInstanceDataSampleComments { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // No key is configured for this entity, so EF Core's key conventions must find one on the
        // model class, or building the model fails.
        modelBuilder.Entity<PostgreSqlDataSampleComment>(entity =>
        {
            entity.ToTable("DataSampleComment", "em2s");

            entity.Property(e => e.CreatedBy).HasMaxLength(200);
            // timestamp(6) keeps microseconds, so audit times keep their sub-second part, unlike
            // the sample Time columns below.
            entity.Property(ct => ct.CreatedDateTime).HasColumnType("timestamp(6) without time zone");
            entity.Property(ut => ut.UpdatedDateTime).HasColumnType("timestamp(6) without time zone");
            entity.Property(e => e.Type).HasMaxLength(100);
            entity.Property(e => e.UpdatedBy).HasMaxLength(200);
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesDataContainer>(entity =>
        {
            entity.ToTable("TimeSeriesDataContainer", "em2s");

            // The unique index makes a second container with the same Name fail when saved, which
            // surfaces as a DbUpdateException from SaveChanges rather than at Add.
            entity.HasIndex(e => e.Name, "UQ_TimeSeriesDataContainer")
                .HasDatabaseName("UQ_TimeSeriesDataContainer")
                .IsUnique();

            entity.Property(e => e.Name)
                .HasMaxLength(200)
                .IsUnicode(false);
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesDataSampleBinary>(entity =>
        {
            // The composite key allows one binary sample per instance per stored second; a second
            // sample for the same pair is a key conflict, not an extra row.
            entity.HasKey(e => new { e.InstanceId, e.Time });

            entity.ToTable("TimeSeriesDataSampleBinary", "em2s");

            entity.Property(e => e.Tags).IsUnicode(false);
            // timestamp(0) makes PostgreSQL round to whole seconds, so 12:00:00.6 is stored as
            // 12:00:01. Two samples sent as 12:00:00.6 and 12:00:01.2 therefore both land on
            // 12:00:01 and collide on the key, even though the change tracker saw them as
            // distinct.
            entity.Property(ct => ct.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(ut => ut.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            // ClientSetNull leaves the database constraint without a cascade, so an instance row
            // cannot be removed while sample rows still point at it; delete the samples first.
            entity.HasOne(d => d.Instance)
                .WithMany(p => p.TimeSeriesDataSampleBinaries)
                .HasForeignKey(d => d.InstanceId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesDataSampleBinary_TimeSeriesInstance");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesDataSampleDouble>(entity =>
        {
            entity.HasKey(e => new { e.InstanceId, e.Time });

            entity.ToTable("TimeSeriesDataSampleDouble", "em2s");

            // Same whole-second rounding as the binary samples, so key collisions follow the same
            // rule.
            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);

            // Same delete rule as the binary samples: remove dependent rows before deleting the
            // instance.
            entity.HasOne(d => d.Instance)
                .WithMany(p => p.TimeSeriesDataSampleDoubles)
                .HasForeignKey(d => d.InstanceId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesDataSampleDouble_TimeSeriesInstance");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesDataSampleHistoryBinary>(entity =>
        {
            // UpdatedTime in the key keeps every revision of a sample. For instance 5 at 10:00:00,
            // updates at 10:05:00.123456 and 10:06:00.5 give two history rows, but two updates
            // within the same microsecond conflict.
            entity.HasKey(e => new { e.InstanceId, e.Time, e.UpdatedTime });

            entity.ToTable("TimeSeriesDataSampleHistoryBinary", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);

            entity.HasOne(d => d.Instance)
                .WithMany(p => p.TimeSeriesDataSampleHistoryBinaries)
                .HasForeignKey(d => d.InstanceId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesDataSampleHistoryBinary_TimeSeriesInstance");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesDataSampleHistoryDouble>(entity =>
        {
            // Mirrors the binary history key, so one row exists per instance, sample second and
            // microsecond update time.
            entity.HasKey(e => new { e.InstanceId, e.Time, e.UpdatedTime });

            entity.ToTable("TimeSeriesDataSampleHistoryDouble", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");
            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);

            entity.HasOne(d => d.Instance)
                .WithMany(p => p.TimeSeriesDataSampleHistoryDoubles)
                .HasForeignKey(d => d.InstanceId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesDataSampleHistoryDouble_TimeSeriesInstance");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesDataSampleStatusRecordBinary>(entity =>
        {
            // Status in the key lets one instance and second hold one row per distinct status. No
            // relationship is configured in this block, so no constraint name or delete rule is
            // set here.
            entity.HasKey(e => new { e.InstanceId, e.Time, e.Status });

            entity.ToTable("TimeSeriesDataSampleStatusRecordBinary", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");
            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesDataSampleStatusRecordDouble>(entity =>
        {
            // Same key shape as the binary status records: a repeated status for the same instance
            // and second is a conflict.
            entity.HasKey(e => new { e.InstanceId, e.Time, e.Status });

            entity.ToTable("TimeSeriesDataSampleStatusRecordDouble", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");
            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);
        });

        // The key comes from EF Core conventions. The unique index allows one binary forecast per
        // instance per issue time, and its data samples point back to it through ForecastId.
        modelBuilder.Entity<PostgreSqlTimeSeriesForecastBinary>(entity =>
        {
            entity.ToTable("TimeSeriesForecastBinary", "em2s");

            entity.HasIndex(e => new { e.InstanceId, e.Time }, "UQ_TimeSeriesForecastBinary")
                .HasDatabaseName("UQ_TimeSeriesForecastBinary")
                .IsUnique();

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesForecastDataSampleBinary>(entity =>
        {
            entity.HasKey(e => new { e.ForecastId, e.Time });

            entity.ToTable("TimeSeriesForecastDataSampleBinary", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);

            // No delete behavior is set, so EF Core's default for this relationship applies,
            // unlike the ClientSetNull instance relationships.
            entity.HasOne(d => d.ForecastBinary)
                .WithMany(p => p.TimeSeriesForecastDataSampleBinaries)
                .HasForeignKey(d => d.ForecastId)
                .HasConstraintName("FK_TimeSeriesForecastDataSampleBinary_TimeSeriesForecastBinary");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesForecastDataSampleDouble>(entity =>
        {
            // Keyed by forecast and time, so each forecast holds at most one double value per
            // stored second.
            entity.HasKey(e => new { e.ForecastId, e.Time });

            entity.ToTable("TimeSeriesForecastDataSampleDouble", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);

            entity.HasOne(d => d.Forecast)
                .WithMany(p => p.TimeSeriesForecastDataSampleDoubles)
                .HasForeignKey(d => d.ForecastId)
                .HasConstraintName("FK_TimeSeriesForecastDataSampleDouble_TimeSeriesForecastDouble");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesForecastDataSampleHistoryBinary>(entity =>
        {
            // History rows name their forecast by InstanceId plus ForecastTime rather than
            // ForecastId, which matches the (InstanceId, Time) unique index on the forecast
            // tables. They add Time and UpdatedTime so every revision of every forecast point is
            // kept.
            entity.HasKey(e => new { e.InstanceId, e.ForecastTime, e.Time, e.UpdatedTime });

            entity.ToTable("TimeSeriesForecastDataSampleHistoryBinary", "em2s");

            // ForecastTime uses whole seconds like the forecast's own Time column, so the two
            // values line up when matching history rows to a forecast.
            entity.Property(e => e.ForecastTime).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);

            entity.HasOne(d => d.Instance)
                .WithMany(p => p.TimeSeriesForecastDataSampleHistoryBinaries)
                .HasForeignKey(d => d.InstanceId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryBinary_TimeSeriesInstance");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesForecastDataSampleHistoryDouble>(entity =>
        {
            // Same four-part key as the binary forecast history.
            entity.HasKey(e => new { e.InstanceId, e.ForecastTime, e.Time, e.UpdatedTime });

            entity.ToTable("TimeSeriesForecastDataSampleHistoryDouble", "em2s");

            entity.Property(e => e.ForecastTime).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);

            entity.HasOne(d => d.Instance)
                .WithMany(p => p.TimeSeriesForecastDataSampleHistoryDoubles)
                .HasForeignKey(d => d.InstanceId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesForecastDataSampleHistoryDouble_TimeSeriesInstance");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesForecastDataSampleStatusRecordBinary>(entity =>
        {
            // Unlike forecast history, status records refer to the forecast by ForecastId, with
            // one row per status per forecast point.
            entity.HasKey(e => new { e.ForecastId, e.Time, e.Status });

            entity.ToTable("TimeSeriesForecastDataSampleStatusRecordBinary", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesForecastDataSampleStatusRecordDouble>(entity =>
        {
            // Same key shape as the binary forecast status records.
            entity.HasKey(e => new { e.ForecastId, e.Time, e.Status });

            entity.ToTable("TimeSeriesForecastDataSampleStatusRecordDouble", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            entity.Property(e => e.UpdatedTime).HasColumnType("timestamp(6) without time zone");

            entity.Property(e => e.Tags).IsUnicode(false);
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesForecastDouble>(entity =>
        {
            entity.ToTable("TimeSeriesForecastDouble", "em2s");

            // As with binary forecasts, a second double forecast for the same instance and issue
            // second fails the unique index on save.
            entity.HasIndex(e => new { e.InstanceId, e.Time }, "UQ_TimeSeriesForecastDouble")
                .HasDatabaseName("UQ_TimeSeriesForecastDouble")
                .IsUnique();

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesInstance>(entity =>
        {
            entity.ToTable("TimeSeriesInstance", "em2s");

            // An instance is unique per container and TimeSeriesId, so the same series can appear
            // once in each container.
            entity.HasIndex(e => new { e.DataContainerId, e.TimeSeriesId }, "UQ_TimeSeriesInstance")
                .HasDatabaseName("UQ_TimeSeriesInstance")
                .IsUnique();

            // These times are rounded to whole seconds, so comparing them with sub-second clock
            // values should allow for that rounding.
            entity.Property(e => e.LastComputeTime).HasColumnType("timestamp(0) without time zone");
            entity.Property(e => e.LockTime).HasColumnType("timestamp(0) without time zone");

            // No delete behavior is set, so EF Core's default governs removing a container that
            // still has instances.
            entity.HasOne(d => d.DataContainer)
                .WithMany(p => p.TimeSeriesInstances)
                .HasForeignKey(d => d.DataContainerId)
                .HasConstraintName("FK_TimeSeriesInstance_DataContainer");
        });

        modelBuilder.Entity<PostgreSqlTimeSeriesInstanceDataSampleComment>(entity =>
        {
            // Join rows link a comment to an instance at a given sample time. The same comment can
            // attach to many instances and times, but each (instance, comment, time) triple only
            // once.
            entity.HasKey(e => new { e.InstanceId, e.CommentId, e.Time });

            entity.ToTable("TimeSeriesInstanceDataSampleComment", "em2s");

            entity.Property(e => e.Time).HasColumnType("timestamp(0) without time zone");

            // With ClientSetNull on both sides, neither the comment nor the instance can be
            // deleted while link rows reference it.
            entity.HasOne(d => d.Comment)
                .WithMany(p => p.TimeSeriesInstanceDataSampleComments)
                .HasForeignKey(d => d.CommentId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesInstanceDataSampleComment_DataSampleComment");

            entity.HasOne(d => d.Instance)
                .WithMany(p => p.TimeSeriesInstanceDataSampleComments)
                .HasForeignKey(d => d.InstanceId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_TimeSeriesInstanceDataSampleComment_TimeSeriesInstance");
        });

        modelBuilder.Entity<PostgreSqlDataSampleHistorizationOption>(entity =>
        {
            // Only the key and table are configured; the other columns follow EF Core naming and
            // type conventions.
            entity.HasKey(k => k.Id);
            entity.ToTable("DataSampleHistorizationOption", "em2s");
        });
    }
}
