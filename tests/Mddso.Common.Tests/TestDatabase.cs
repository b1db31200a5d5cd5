using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Projections;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using MddsoDbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Tests;

/// <summary>
/// One fresh database per test run, made from the server in MDSSC_DB_CONNECTION_STRING: the scan engine's
/// tables from the stand-in, then the project's migration. The variable is pointed at it for the run, and
/// the database is dropped when the process exits. Tests fail when no server is configured.
/// </summary>
public static class TestDatabase
{
    private static readonly Lazy<Task> Ready = new(CreateAsync);

    public static Task EnsureReadyAsync() => Ready.Value;

    private static async Task CreateAsync()
    {
        var serverConnectionString = Environment.GetEnvironmentVariable(DataSourceBuilder.ConnectionStringVariable)
                                     ?? throw new InvalidOperationException(
                                         $"{DataSourceBuilder.ConnectionStringVariable} must name a PostgreSQL server (see README).");
        var databaseName = $"mddso_test_{Guid.NewGuid():N}";
        await ExecuteAsync(serverConnectionString, $"CREATE DATABASE {databaseName}");
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            NpgsqlConnection.ClearAllPools();
            ExecuteAsync(serverConnectionString, $"DROP DATABASE IF EXISTS {databaseName} WITH (FORCE)").GetAwaiter().GetResult();
        };

        var testConnectionString = new NpgsqlConnectionStringBuilder(serverConnectionString) { Database = databaseName }.ConnectionString;
        Environment.SetEnvironmentVariable(DataSourceBuilder.ConnectionStringVariable, testConnectionString);

        await ScanEngineSchema.EnsureCreatedAsync();
        await using var context = CreateContext(new FixedTenant(null));
        await context.Database.MigrateAsync();
    }

    /// <summary>One pool for every context the tests make themselves.</summary>
    internal static readonly Lazy<NpgsqlDataSource> DataSource = new(() => DataSourceBuilder.BuildContextDataSource(1, 10));

    public static MddsoDbContext CreateContext(jalridex.mdcs.common.ITenantProvider tenantProvider)
    {
        var options = new DbContextOptionsBuilder<MddsoDbContext>()
            .UseNpgsql(DataSource.Value)
            .Options;
        return new MddsoDbContext(options, tenantProvider);
    }

    /// <summary>A scan row (the scan engine owns the table) for the tenant of the calling flow.</summary>
    public static async Task<string> AddScanAsync(IServiceProvider services, string storageId, string? workflowId,
        ScanningState state = default)
    {
        var id = Guid.NewGuid().ToString();
        await using var context = await services.GetRequiredService<IDbContextFactory<MddsoDbContext>>().CreateDbContextAsync();
        context.ScanWithProps.Add(new ScanCompositeProjectionSql
        {
            Id = id, Name = "scan", StorageId = storageId, UserId = "user", ScanningState = state, StartTime = DateTime.UtcNow,
            StopTime = DateTime.UtcNow, RealTimeStartDate = DateTime.UtcNow, AdditionalProperties = new AdditionalProperties { WorkflowId = workflowId }
        });
        await context.SaveChangesAsync();
        return id;
    }

    private static async Task ExecuteAsync(string connectionString, string sql)
    {
        await using var connection = new NpgsqlConnection(connectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}

public sealed record FixedTenant(string? TenantId) : jalridex.mdcs.common.ITenantProvider;
