using RallavikSystems.Em2s.TimeSeries;

using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;

using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

/// <summary>
/// Base DTO to handle saving and retriving data samples from the database.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public abstract class DataSampleBasePersistenceDto<T>
{
    public DateTime Inserted_Time { get; set; }
    public DateTime Updated_Time { get; set; }
    public int Status { get; set; }
    /// <summary>
    /// Dapper sets no property for a NULL column, so <see cref="HasValue"/> tells a stored zero or
    /// false from a missing value.
    /// </summary>
    public T? Value { get => value; set { this.value = value; HasValue = true; } }
    internal bool HasValue { get; private set; }
    private T? value;
    public byte Quality { get; set; }
    public bool Is_Ignored { get; set; }
    public bool Is_Valid { get; set; }
    public string? Tags { get; set; }
    protected DateTime Time { get; set; }

    /// <summary>
    /// Converts the DTO to its equivalent data sample to push in a dedicated container.
    /// </summary>
    /// <remarks>
    /// Always include tags and status 'RecordByEvent' when converting from save operation.
    /// </remarks>
    /// <returns>A data sample.</returns>
    internal virtual DataSample<T> ConvertToDataSampleFromSave()
    {
        // Save results take their sample time from the insert time, so Time must be set before
        // conversion reads it.
        Time = Inserted_Time;

        return ConvertToDataSample(includeTags: true, includeRecordByStatus: true);
    }

    /// <summary>
    /// Converts the DTO to its equivalent data sample to push in a dedicated container.
    /// </summary>
    /// <remarks>
    /// Always exclude tags and status 'RecordByEvent' when converting from search operation.
    /// </remarks>
    /// <param name="includeTags">True to include tags, false otherwise.</param>
    /// <param name="includeRecordByStatus">True to include status 'RecordByEvent', false otherwise.</param>
    /// <returns>A data sample.</returns>
    internal virtual DataSampleBuilder<T> ConvertToDataSample(bool includeTags, bool includeRecordByStatus)
    {
        // Times from the database come back as Unspecified; they are marked UTC without any shift,
        // so the stored value must already be UTC.
        Time = DateTime.SpecifyKind(Time, DateTimeKind.Utc);
        Updated_Time = DateTime.SpecifyKind(Updated_Time, DateTimeKind.Utc);

        return DataSampleConverter(includeTags);
    }

    private DataSampleBuilder<T> DataSampleConverter(bool includeTags)
    {
        // Only a NULL value is a missing sample; a real zero or false comes back as a value.
        var sampleBuilder = !HasValue
            ? DataSample<T>.CreateMissing(Time, Updated_Time)
            : DataSample.Create<T>(Time, Value);

        // The status column holds the priority byte; values above 255 wrap when cast to byte.
        sampleBuilder.WithStatus(DataSampleStatus.FromPriority((byte)Status));
        sampleBuilder.WithUpdatedTime(Updated_Time);
        // The quality byte is cast straight to the enum, so a byte with no named member still
        // passes through.
        sampleBuilder.WithQuality((DataSampleQuality)Quality);
        sampleBuilder.WithIgnoredState(Is_Ignored);
        sampleBuilder.WithValidity(Is_Valid);

        // Null tags mean no tags; a JSON "null" string would make the deserialized list null and
        // fail in the loop.
        if (includeTags && Tags is not null)
        {
            var tagsObject = JsonSerializer.Deserialize<List<TagPersistenceDto>>(Tags);

            foreach (var tag in tagsObject!)
            {
                // A tag without a value is added by name only, keeping value-less tags distinct
                // from tags with an empty value.
                if (tag.Value is not null)
                {
                    sampleBuilder.Tags.Add(tag.Name, tag.Value);
                }
                else
                {
                    sampleBuilder.Tags.Add(tag.Name);
                }
            }
        }

        return sampleBuilder;
    }
}
