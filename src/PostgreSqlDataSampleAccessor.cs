/*
 * Reads time-series data samples from PostgreSQL through Npgsql. Each public method binds its
 * query-specific parameters, plus the shared instance and filter parameters, to SQL text supplied
 * by the caller, then prepares and executes the command and turns the result rows into DataSample
 * objects. Rows are read in a cursor-style loop in which the row builder advances the reader
 * itself. Every step after the first ReadAsync therefore expects the reader to already be on the
 * row it should read. When per-status records are requested, consecutive rows with the same sample
 * time are folded into one sample, so those rows have to come back next to each other.
 */
using System.Buffers;
using System.Text.Json;
using Npgsql;
using RallavikSystems.Em2s.TimeSeries;
using RallavikSystems.Em2s.TimeSeries.ForecastData;
using RallavikSystems.Em2s.TimeSeries.Instances;
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

public static class PostgreSqlDataSampleAccessor<TValue>
{
    /// <summary>
    /// Uses the history parameter set when the query has a snapshot time, then builds samples until
    /// the builder reports that the reader is exhausted; an empty result gives an empty list.
    /// </summary>
    private static async Task<List<DataSample<TValue>>> GetDataSamplesInternalAsync(
        TimeSeriesQueryBase query,
        TimeSeriesInstance instance,
        NpgsqlCommand command,
        IValueReader<TValue> valueReader,
        CancellationToken cancellationToken)
    {
        if (query.SnapshotTime != null)
            AddCommonHistoryParameters(query, command, instance);
        else
            AddCommonParameters(query, command, instance);

        await command.PrepareAsync(cancellationToken);

        var results = new List<DataSample<TValue>>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        // This ReadAsync puts the reader on the first row; after that ReadAndBuildDataSampleAsync
        // advances it, so an extra ReadAsync in the loop would skip rows.
        if (await reader.ReadAsync(cancellationToken))
            while (await ReadAndBuildDataSampleAsync(query, results, reader, valueReader, cancellationToken)) ;

        return results;
    }

    /// <summary>
    /// Builds one sample from the current row and advances the reader past every row that belongs
    /// to it, returning whether the reader now sits on another row.
    /// </summary>
    private static async Task<bool> ReadAndBuildDataSampleAsync(
        TimeSeriesQueryBase query,
        List<DataSample<TValue>> dataSampleList,
        NpgsqlDataReader reader,
        IValueReader<TValue> valueReader,
        CancellationToken cancellationToken)
    {
        var time = DateTime.SpecifyKind(reader.GetDateTime(SelectQueryColumns.TimeIndex), DateTimeKind.Utc);
        var updatedTime = DateTime.SpecifyKind(reader.GetDateTime(SelectQueryColumns.UpdatedTimeIndex), DateTimeKind.Utc);
        var status = reader.GetByte(SelectQueryColumns.StatusIndex);
        var quality = reader.GetByte(SelectQueryColumns.QualityIndex);
        var isIgnored = reader.GetBoolean(SelectQueryColumns.IsIgnoredIndex);
        var isValid = reader.GetBoolean(SelectQueryColumns.IsValidIndex);
        // The optional columns follow the fixed ones: tags are at 7 when requested, and the
        // status-record block starts right after, at 8 with tags and at 7 without.
        var tagOrdinal = query.IncludeTags ? 7 : 6;

        DataSampleBuilder<TValue> dataSample;
        // A NULL value column gives a missing sample that still carries its time and updated time.
        if (reader.IsDBNull(SelectQueryColumns.ValueIndex))
        {
            dataSample = DataSample<TValue>
                .CreateMissing(time, updatedTime);
        }
        else
        {
            var value = valueReader.ReadValue(reader, SelectQueryColumns.ValueIndex);
            dataSample = DataSample
                .Create(time, value);
        }
        dataSample
            .WithStatus(DataSampleStatus.FromPriority(status))
            .WithUpdatedTime(updatedTime);

        dataSample
            .WithQuality((DataSampleQuality)quality)
            .WithIgnoredState(isIgnored)
            .WithValidity(isValid);

        if (query.IncludeTags)
            AddTagsIfPresent(reader, tagOrdinal, dataSample);

        bool hasMoreRows;
        // Reading status records can consume several rows, so advancing the reader is left to that
        // reader instead of a single ReadAsync.
        if (query.IncludeRecordByStatus)
        {
            var statusOrdinal = tagOrdinal + 1;
            hasMoreRows = await AddStatusRecordAsync(reader, query.IncludeTags, time, statusOrdinal, dataSample, valueReader, cancellationToken);
        }
        else
            hasMoreRows = await reader.ReadAsync(cancellationToken);

        // The sample is added only after the reader has moved on, once every status record for
        // this time has been attached.
        dataSampleList.Add(dataSample);

        return hasMoreRows;
    }

    /// <summary>
    /// Returns whether another row follows; a NULL in the first status-record column means the
    /// sample has no status records, so only one row is consumed.
    /// </summary>
    private static async Task<bool> AddStatusRecordAsync(
        NpgsqlDataReader reader,
        bool includeTags,
        DateTime currentTime,
        int ordinalColumn,
        DataSampleBuilder<TValue> dataSample,
        IValueReader<TValue> valueReader,
        CancellationToken cancellationToken)
    {
        // If the first status record is NULL, just advance the reader.
        if (reader.IsDBNull(ordinalColumn))
            return await reader.ReadAsync(cancellationToken);

        // Otherwise use the specialized status-record reader.
        return await ReadStatusRecordsAsync(reader, includeTags, currentTime, ordinalColumn, dataSample, valueReader,
            cancellationToken);
    }

    /// <summary>
    /// Relative to ordinalColumn, each row holds record time, status priority, value, quality,
    /// ignored flag, validity and optional tags; the record time becomes the record's updated time.
    /// </summary>
    private static async Task<bool> ReadStatusRecordsAsync(
        NpgsqlDataReader reader,
        bool includeTags,
        DateTime currentTime,
        int ordinalColumn,
        DataSampleBuilder<TValue> dataSample,
        IValueReader<TValue> valueReader,
        CancellationToken cancellationToken)
    {
        bool hasMoreRows;
        // The loop continues while the next row has the same sample time as currentTime: for rows
        // timed T1, T1, T2, the first two become status records of one sample, and the loop stops
        // on the T2 row, which the caller builds as the next sample.
        do
        {
            var recordTime = DateTime.SpecifyKind(reader.GetDateTime(ordinalColumn), DateTimeKind.Utc);
            var status = reader.GetByte(ordinalColumn + 1);

            var quality = (DataSampleQuality)reader.GetByte(ordinalColumn + 3);

            var isIgnored = reader.GetBoolean(ordinalColumn + 4);
            var isValid = reader.GetBoolean(ordinalColumn + 5);

            var dataSampleStatus = DataSampleStatus.FromPriority(status);
            // A NULL value stores a missing entry for that status instead of reading a value.
            var recordBuilder = reader.IsDBNull(ordinalColumn + 2)
                ? dataSample.RecordByStatus.SetMissing(dataSampleStatus)
                : dataSample.RecordByStatus.Set(dataSampleStatus, valueReader.ReadValue(reader, ordinalColumn + 2));

            recordBuilder
                .WithUpdatedTime(recordTime)
                .WithQuality(quality)
                .WithIgnoredState(isIgnored)
                .WithValidity(isValid);

            if (includeTags)
                AddTagsIfPresent(reader, ordinalColumn + 6, recordBuilder);
        } while ((hasMoreRows = await reader.ReadAsync(cancellationToken)) &&
                 DateTime.SpecifyKind(reader.GetDateTime(SelectQueryColumns.TimeIndex), DateTimeKind.Utc) == currentTime);

        // After the loop either another sample row exists (returns true) or reader is exhausted (false)
        return hasMoreRows;
    }

    /// <summary>
    /// Binds the query time and DataSampleCount as the row limit, then follows the common read
    /// path.
    /// </summary>
    public static async Task<IEnumerable<DataSample<TValue>>> GetDataSamplesForInstantAsync(
        NpgsqlConnection connection,
        InstantTimeSeriesQuery query,
        TimeSeriesInstance instance,
        string commandText,
        IValueReader<TValue> valueReader,
        CancellationToken cancellationToken)
    {
        await using var command = new NpgsqlCommand(commandText, connection);

        command.Parameters.AddWithValue("queryTime", query.Time);
        command.Parameters.AddWithValue("limit", query.DataSampleCount);

        return await GetDataSamplesInternalAsync(query, instance, command, valueReader, cancellationToken);
    }

    /// <summary>
    /// Binds the interval's start and end times, then follows the common read path.
    /// </summary>
    public static async Task<IEnumerable<DataSample<TValue>>> GetDataSamplesWithInIntervalAsync(
        NpgsqlConnection connection,
        IntervalTimeSeriesQuery query,
        TimeSeriesInstance instance,
        string commandText,
        IValueReader<TValue> valueReader,
        CancellationToken cancellationToken)
    {
        await using var command = new NpgsqlCommand(commandText, connection);

        command.Parameters.AddWithValue("queryStartTime", query.StartTime);
        command.Parameters.AddWithValue("queryEndTime", query.EndTime);

        return await GetDataSamplesInternalAsync(query, instance, command, valueReader, cancellationToken);
    }

    /// <summary>
    /// Binds the interval, the forecast time and the common filters, but never the snapshot
    /// parameter, and returns null rather than an empty forecast when no sample is read.
    /// </summary>
    public static async Task<ForecastDataSamples<TValue>?> GetForecastDataSamplesAsync(
        NpgsqlConnection connection,
        TimeSeriesForecastDataIntervalQuery query,
        TimeSeriesInstance instance,
        string commandText,
        IValueReader<TValue> valueReader,
        CancellationToken cancellationToken)
    {
        await using var command = new NpgsqlCommand(commandText, connection);

        command.Parameters.AddWithValue("queryStartTime", query.DataSamplesQuery.StartTime);
        command.Parameters.AddWithValue("queryEndTime", query.DataSamplesQuery.EndTime);
        command.Parameters.AddWithValue("forecastTime", query.Time);

        AddCommonParameters(query.DataSamplesQuery, command, instance);

        await command.PrepareAsync(cancellationToken);

        var dataSampleList = new List<DataSample<TValue>>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        // A forecast with no sample in the interval comes back as one row with NULL sample columns.
        if (await reader.ReadAsync(cancellationToken) && !reader.IsDBNull(SelectQueryColumns.TimeIndex))
            while (await ReadAndBuildDataSampleAsync(query.DataSamplesQuery, dataSampleList, reader, valueReader, cancellationToken)) ;

        return dataSampleList.Count > 0
            ? new ForecastDataSamples<TValue>(
                new Forecast(query.Time), 
                dataSampleList)
            : null;
    }

    // ---------------------------
    // Helpers
    // ---------------------------

    private static void AddTagsIfPresent(
        NpgsqlDataReader reader,
        int ordinalColumn,
        IDataSampleBuilder dataSample)
    {
        if (reader.IsDBNull(ordinalColumn)) return;

        // Tags arrive as a JSON array of names with optional values; a JSON null adds nothing, and
        // entries without a value are added as name-only tags.
        var tags = JsonSerializer.Deserialize<List<TagPersistenceDto>>(reader.GetString(ordinalColumn));
        if (tags is null) return;
        foreach (var tag in tags)
            if (tag.Value is not null)
                dataSample.Tags.Add(tag.Name, tag.Value);
            else
                dataSample.Tags.Add(tag.Name);
    }


    /// <summary>
    /// Always binds instanceId; status include and exclude lists (as short priority arrays) and the
    /// ignored and validity filters are bound only when set, so the command text has to match the
    /// filters present.
    /// </summary>
    private static void AddCommonParameters(
        TimeSeriesQueryBase query, 
        NpgsqlCommand command,
        TimeSeriesInstance instance)
    {
        command.Parameters.AddWithValue("instanceId", instance.Id);

        if (query.Status.Includes.Count > 0)
        {
            var statusIncludes = query.Status.Includes.Select(p => (short)p.Priority).ToArray();
            command.Parameters.AddWithValue("statusInclude", statusIncludes);
        }

        if (query.Status.Excludes.Count > 0)
        {
            var statusExcludes = query.Status.Excludes.Select(p => (short)p.Priority).ToArray();
            command.Parameters.AddWithValue("statusExclude", statusExcludes);
        }

        if (query.IsIgnored != null)
            command.Parameters.AddWithValue("isIgnored", query.IsIgnored);

        if (query.IsValid != null)
            command.Parameters.AddWithValue("isValid", query.IsValid);
    }

    private static void AddCommonHistoryParameters(
        TimeSeriesQueryBase query, 
        NpgsqlCommand command, 
        TimeSeriesInstance instance)
    {
        // The null-forgiving operator relies on GetDataSamplesInternalAsync calling this only
        // after it has checked SnapshotTime.
        command.Parameters.AddWithValue("snapshotTime", query.SnapshotTime!.Value);

        AddCommonParameters(query, command, instance);
    }
}
