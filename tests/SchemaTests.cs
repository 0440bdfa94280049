/*
 * Checks the em2s schema that migrations build, in two tests. The first inspects the shared test
 * database: its table count, the routines the repositories call, and that the last migration's
 * target model agrees with the model snapshot. The second works on a separate database. It
 * migrates up, reverts every migration, checks that only the history table is left and the schema
 * is gone, then migrates up again.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

[Collection(nameof(DatabaseCollection))]
public class SchemaTests(DatabaseFixture database)
{
    [Fact]
    public async Task MigratingAnEmptyDatabaseBuildsTheTablesAndTheRoutinesTheRepositoriesCall()
    {
        await using var connection = await database.Provider.GetDataSource().OpenConnectionAsync();

        // ToHashSet makes the count one per distinct table name.
        var tables = (await connection.QueryAsync<string>("SELECT table_name FROM information_schema.tables WHERE table_schema = 'em2s'")).ToHashSet();
        Assert.Equal(19, tables.Count);
        Assert.Contains("DataSampleHistorizationOption", tables);

        var routines = (await connection.QueryAsync<string>("SELECT routine_name FROM information_schema.routines WHERE routine_schema = 'em2s'")).ToHashSet();
        // Superset passes when all six routine names are present, whatever other routines also
        // exist.
        Assert.Superset(new HashSet<string>
        {
            "add_data_sample_double", "delete_data_sample_records_double",
            "add_data_sample_binary", "delete_data_sample_records_binary",
            "add_forecast_data_sample_double", "add_forecast_data_sample_binary",
        }, routines);

        await using var context = new PostgreSqlDbContextFactory().CreateDbContext([database.ConnectionString]);
        var migrations = context.GetService<IMigrationsAssembly>();
        // The model differ needs finalized, runtime-initialized relational models, so both sides
        // go through this local function.
        IRelationalModel Finalized(IModel model) => context.GetService<IModelRuntimeInitializer>().Initialize(((IMutableModel)model).FinalizeModel(), designTime: true).GetRelationalModel();
        var last = migrations.CreateMigration(migrations.Migrations.Last().Value, context.Database.ProviderName!);
        // A model snapshot that has changed without a matching migration would make this assertion
        // fail.
        Assert.False(context.GetService<IMigrationsModelDiffer>().HasDifferences(Finalized(last.TargetModel!), Finalized(migrations.ModelSnapshot!.Model)));
    }

    [Fact]
    public async Task TheMigrationsRevertToAnEmptyDatabaseAndApplyAgain()
    {
        // A database of its own keeps the revert from dropping tables the other tests use.
        var connectionString = new NpgsqlConnectionStringBuilder(database.ConnectionString) { Database = "em2s_tests_revert" }.ConnectionString;
        DatabaseFixture.CreateEmptyDatabase(connectionString);
        await using var context = new PostgreSqlDbContextFactory().CreateDbContext([connectionString]);
        context.Database.Migrate();

        // The target "0" reverts every applied migration.
        await context.GetService<IMigrator>().MigrateAsync("0");

        await using (var connection = new NpgsqlConnection(connectionString))
        {
            // Equal on a one-element collection requires the history table to be the only table
            // left.
            Assert.Equal(["__EFMigrationsHistory"], await connection.QueryAsync<string>("SELECT table_name FROM information_schema.tables WHERE table_schema IN ('public', 'em2s')"));
            // A count of zero means reverting dropped the em2s schema itself.
            Assert.Equal(0, await connection.ExecuteScalarAsync<int>("SELECT count(*) FROM pg_namespace WHERE nspname = 'em2s'"));
        }
        context.Database.Migrate();
        // No pending migrations means the second Migrate reapplied all of them.
        Assert.Empty(context.Database.GetPendingMigrations());
    }
}
