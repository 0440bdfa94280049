/*
 * Gives Entity Framework design-time tooling a PostgreSqlTimeSeriesContext built from the
 * connection string passed as the first argument.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.TimeSeries.PostgreSql;

public class PostgreSqlDbContextFactory : IDesignTimeDbContextFactory<PostgreSqlTimeSeriesContext>
{
    public PostgreSqlTimeSeriesContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<PostgreSqlTimeSeriesContext>();
        // With no arguments, a localhost connection string is used.
        optionsBuilder.UsePostgreSql(args.Length == 0
            ? "Host=localhost;Database=Em2s.Application.Database;"
            : args[0]);

        return new PostgreSqlTimeSeriesContext(optionsBuilder.Options);
    }
}
