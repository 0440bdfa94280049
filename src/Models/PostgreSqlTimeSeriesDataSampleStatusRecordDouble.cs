/*
 * Scalar status record row with the double base columns and no instance link.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesDataSampleStatusRecordDouble : TimeSeriesDataSamplesDoubleBase
{ }
