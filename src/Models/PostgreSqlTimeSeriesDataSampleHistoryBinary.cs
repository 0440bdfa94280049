/*
 * History row for binary samples; all columns and the instance link come from the history binary
 * base.
 */
namespace Lordetro.Em2s.TimeSeries.PostgreSql.Models;

public class PostgreSqlTimeSeriesDataSampleHistoryBinary : TimeSeriesDataSampleHistoryBinaryBase
{}
