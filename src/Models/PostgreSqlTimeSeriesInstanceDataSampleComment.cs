/*
 * Join entity tying a comment to an instance at a sample time. This lets one comment be attached
 * to several instances and times.
 */
using System;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesInstanceDataSampleComment
{
    #region Navigation properties
    public virtual PostgreSqlDataSampleComment Comment { get; set; } = null!;
    public virtual PostgreSqlTimeSeriesInstance Instance { get; set; } = null!;
    #endregion Navigation properties

    public int InstanceId { get; set; }
    public int CommentId { get; set; }
    public DateTime Time { get; set; }
}
