/*
 * Columns shared by binary sample rows: the instance id, the sample and update times, status,
 * quality, flags, tags and a nullable byte array value.
 */
using System;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class TimeSeriesDataSampleBinaryBase
{
    public int InstanceId { get; set; }

    public DateTime Time { get; set; }
    public DateTime UpdatedTime { get; set; }
    public byte Status { get; set; }
    public byte[]? Value { get; set; }
    public byte Quality { get; set; }
    public bool? IsIgnored { get; set; }
    public bool IsValid { get; set; }
    public string? Tags { get; set; }
}
