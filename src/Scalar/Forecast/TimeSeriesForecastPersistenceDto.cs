/*
 * Carries a forecast's time and the instance id it belongs to, both settable only at construction
 * or in an initializer.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Forecast
{
    public class TimeSeriesForecastPersistenceDto
    {
        /// <summary>
        /// A parameterless constructor, so the object can be created first and then populated
        /// through init setters.
        /// </summary>
        public TimeSeriesForecastPersistenceDto()
        {
        }

        public TimeSeriesForecastPersistenceDto(DateTime time, int instance_Id)
        {
            Time = time;
            Instance_Id = instance_Id;
        }

        public DateTime Time { get; init; }
        public int Instance_Id { get; init; }
    }
}
