#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    [DbContext(typeof(PostgreSqlTimeSeriesContext))]
    [Migration("20230503101354_InitialPostgreSql")]
    /// <inheritdoc />
    public partial class InitialPostgreSql : Migration
    {
       
    }
}
