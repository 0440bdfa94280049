/*
 * Binary status record row; it adds nothing to the binary base and has no instance link.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesDataSampleStatusRecordBinary : TimeSeriesDataSampleBinaryBase
{ }
