/*
 * Pairs an already resolved instance id with a time series deletion request after validating both,
 * and exposes the request's time series and criteria alongside that id.
 */
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;

internal sealed class TimeSeriesToDelete
{
    private readonly TimeSeriesDataSamplesDeletion timeSeriesCriteria;

    public TimeSeriesToDelete(int instanceId, TimeSeriesDataSamplesDeletion timeSeriesCriteria)
    {
        ValidationHelper.IsValidId(instanceId, "instanceId");
        ValidationHelper.IsNotNull(timeSeriesCriteria, "timeSeriesCriteria");

        InstanceId = instanceId;
        this.timeSeriesCriteria = timeSeriesCriteria;
    }

    /// <summary>
    /// Both pass-through properties read the wrapped request on each access instead of keeping
    /// their own values.
    /// </summary>
    public ITimeSeries TimeSeries => timeSeriesCriteria.TimeSeries;

    public int InstanceId { get; }

    public DataSamplesDeletionCriteria Criteria => timeSeriesCriteria.Criteria;
}
