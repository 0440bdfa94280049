/*
 * Stores one sample comment as an entity: an integer key, a type and a message, and who created
 * and last updated it and when. It is tied to series instances and sample times only through a
 * collection of instance-comment join rows.
 */
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlDataSampleComment : IDataSamplesCommentPersistence
{
    #region Navigation properties
    public virtual ICollection<PostgreSqlTimeSeriesInstanceDataSampleComment> TimeSeriesInstanceDataSampleComments { get; } = new List<PostgreSqlTimeSeriesInstanceDataSampleComment>();
    #endregion Navigation properties

    public int Id { get; set; }
    public string Type { get; set; } = null!;
    public string Message { get; set; } = null!;

    DateTime createdTime;
    public DateTime CreatedDateTime
    {
        get
        {
            return createdTime;
        }
        set
        {
            // SpecifyKind relabels the value as UTC without shifting it, so a Local 10:00 is kept
            // as 10:00 UTC. UpdatedDateTime does the same.
            createdTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }
    }

    public string CreatedBy { get; set; } = null!;

    DateTime updatedTime;
    public DateTime UpdatedDateTime
    {
        get
        {
            return updatedTime;
        }
        set
        {
            updatedTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }
    }

    public string UpdatedBy { get; set; } = null!;
}
