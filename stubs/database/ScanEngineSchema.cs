// Stand-in for the maker's database.common package: creates the scan engine's tables (scan_engine_schema.sql) in a fresh database.
namespace jalridex.mdss.database.common;

public static class ScanEngineSchema
{
    /// <summary>Idempotent: tables and indexes that exist are left as they are.</summary>
    public static async Task EnsureCreatedAsync(CancellationToken cancellationToken = default)
    {
        await using var stream = typeof(ScanEngineSchema).Assembly.GetManifestResourceStream("scan_engine_schema.sql")
                                 ?? throw new InvalidOperationException("scan_engine_schema.sql is not embedded.");
        using var reader = new StreamReader(stream);
        var script = await reader.ReadToEndAsync(cancellationToken);

        await using var dataSource = DataSourceBuilder.BuildContextDataSource(1, 1);
        await using var command = dataSource.CreateCommand(script);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
