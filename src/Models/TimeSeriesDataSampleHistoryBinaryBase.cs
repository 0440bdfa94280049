/*
 * Columns of binary history rows: the binary sample columns plus a ChangeType byte and an Instance
 * navigation. Derived history classes therefore get the instance link without declaring it.
 */
using System;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class TimeSeriesDataSampleHistoryBinaryBase
{
    #region Navigation properties
    public virtual PostgreSqlTimeSeriesInstance Instance { get; set; } = null!;
    #endregion Navigation properties

    public int InstanceId { get; set; }
    public DateTime Time { get; set; }
    public DateTime UpdatedTime { get; set; }
    public byte Status { get; set; }
    public byte[]? Value { get; set; }
    public byte Quality { get; set; }
    public bool? IsIgnored { get; set; }
    public bool IsValid { get; set; }
    public string? Tags { get; set; }
    public byte ChangeType { get; set; }
}
