using Dapper;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

[Collection(nameof(DatabaseCollection))]
public class SchemaTests(DatabaseFixture database)
{
    [Fact]
    public async Task MigratingAnEmptyDatabaseBuildsTheTablesAndTheRoutinesTheRepositoriesCall()
    {
        await using var connection = await database.Provider.GetDataSource().OpenConnectionAsync();

        var tables = (await connection.QueryAsync<string>("SELECT table_name FROM information_schema.tables WHERE table_schema = 'em2s'")).ToHashSet();
        Assert.Equal(19, tables.Count);
        Assert.Contains("DataSampleHistorizationOption", tables);

        var routines = (await connection.QueryAsync<string>("SELECT routine_name FROM information_schema.routines WHERE routine_schema = 'em2s'")).ToHashSet();
        Assert.Superset(new HashSet<string>
        {
            "add_data_sample_double", "delete_data_sample_records_double",
            "add_data_sample_binary", "delete_data_sample_records_binary",
            "add_forecast_data_sample_double", "add_forecast_data_sample_binary",
        }, routines);
    }
}
