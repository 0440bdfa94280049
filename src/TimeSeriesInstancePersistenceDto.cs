/*
 * Holds a time series instance row read from the database and converts it into a
 * TimeSeriesInstance whose times are marked as UTC.
 */
using RallavikSystems.Em2s.TimeSeries.Instances;

using System;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

internal class TimeSeriesInstancePersistenceDto
{
    public int Id { get; set; }
    public DateTime? Last_Compute_Time { get; set; }
    public DateTime? FirstDataSampleTime { get; set; }
    public DateTime? LastDataSampleTime { get; set; }
    public DateTime? Lock_Time { get; set; }
    public Guid Time_Series_Id { get; set; }

    internal TimeSeriesInstance ConvertToTimeSeriesInstances(int id)
    {
        // The id argument, not the Id property, becomes the identifier. SpecifyKind only relabels
        // the kind, so a stored 10:00 stays 10:00 UTC, and a null time stays null.
        return new(id)
        {
            LastComputeTime = Last_Compute_Time != null ? DateTime.SpecifyKind((DateTime)Last_Compute_Time, DateTimeKind.Utc) : null,
            FirstDataSampleTime = FirstDataSampleTime != null ? DateTime.SpecifyKind((DateTime)FirstDataSampleTime, DateTimeKind.Utc) : null,
            LastDataSampleTime = LastDataSampleTime != null ? DateTime.SpecifyKind((DateTime)LastDataSampleTime, DateTimeKind.Utc) : null,
            LockTime = Lock_Time != null ? DateTime.SpecifyKind((DateTime)Lock_Time, DateTimeKind.Utc) : null
        };
    }
}
