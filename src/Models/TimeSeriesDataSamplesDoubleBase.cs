/*
 * Columns shared by scalar sample rows. Value is a nullable double, and IsIgnored is nullable
 * while IsValid is not.
 */
using System;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class TimeSeriesDataSamplesDoubleBase
{
    public int InstanceId { get; set; }
    public DateTime Time { get; set; }
    public DateTime UpdatedTime { get; set; }
    public byte Status { get; set; }
    public double? Value { get; set; }
    public byte Quality { get; set; }
    public bool? IsIgnored { get; set; }
    public bool IsValid { get; set; }
    public string? Tags { get; set; }
}
