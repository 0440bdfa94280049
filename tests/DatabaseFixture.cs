/*
 * Provides the xUnit collection fixture that every test class here shares: its constructor
 * prepares the database once, and the tests then use ConnectionString and Provider.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Npgsql;
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

/// <summary>
/// Does the host's part once for all tests: turns on Npgsql's legacy timestamp behaviour, makes an
/// empty database from EM2S_TEST_CONNECTION_STRING and migrates it through PostgreSqlDbContextFactory.
/// </summary>
public sealed class DatabaseFixture
{
    public DatabaseFixture()
    {
        // Set before any Npgsql connection is opened below, because Npgsql reads this switch when
        // it is first used.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        ConnectionString = Environment.GetEnvironmentVariable("EM2S_TEST_CONNECTION_STRING")
            ?? throw new InvalidOperationException("Set EM2S_TEST_CONNECTION_STRING (see README.md).");

        CreateEmptyDatabase(ConnectionString);

        // PostgreSqlDbContextFactory takes the connection string as its argument array; Migrate
        // then applies the schema to the new empty database before any test runs.
        using var context = new PostgreSqlDbContextFactory().CreateDbContext([ConnectionString]);
        context.Database.Migrate();
        Provider = new Em2sNpgsqlDataSourceProvider(Options.Create(new TimeSeriesRepositoryOptions { ConnectionString = ConnectionString }));
    }

    /// <summary>Drops and re-creates the database that the connection string names.</summary>
    public static void CreateEmptyDatabase(string connectionString)
    {
        var builder = new NpgsqlConnectionStringBuilder(connectionString);
        // The target name is kept and the builder is pointed at the postgres maintenance database,
        // since PostgreSQL cannot drop a database while connected to it.
        var database = builder.Database!;
        builder.Database = "postgres";
        // Clears any search path taken from the test connection string for this maintenance
        // connection.
        builder.SearchPath = null;
        using (var connection = new NpgsqlConnection(builder.ConnectionString))
        {
            connection.Open();
            // WITH (FORCE) ends other sessions on the database, so the drop does not fail while
            // connections to it remain open.
            using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)", connection);
            drop.ExecuteNonQuery();
            using var create = new NpgsqlCommand($"CREATE DATABASE \"{database}\"", connection);
            create.ExecuteNonQuery();
        }
    }

    public string ConnectionString { get; }

    public Em2sNpgsqlDataSourceProvider Provider { get; }
}

/// <summary>
/// Test classes marked with this collection share one DatabaseFixture, and xUnit does not run them
/// in parallel with each other.
/// </summary>
[CollectionDefinition(nameof(DatabaseCollection))]
public sealed class DatabaseCollection : ICollectionFixture<DatabaseFixture>;
