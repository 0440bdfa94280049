/*
 * A forecast data sample row, identified by its Forecast_Id.
 */
using Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Forecast;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar
{
    public class ForecastDataSamplePersistenceDto<T>: DataSampleBasePersistenceDto<T> 
    {
        public int Forecast_Id { get; set; }
    }
}
