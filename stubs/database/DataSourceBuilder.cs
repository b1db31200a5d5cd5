// Stand-in for the maker's database.common package: the PostgreSQL data source, from the connection string in MDSSC_DB_CONNECTION_STRING.
using Npgsql;

namespace jalridex.mdss.database.common;

public static class DataSourceBuilder
{
    public const string ConnectionStringVariable = "MDSSC_DB_CONNECTION_STRING";

    /// <summary>Dynamic JSON is on, so POCO and list columns map to jsonb.</summary>
    public static NpgsqlDataSource BuildContextDataSource(int minPoolSize, int maxPoolSize)
    {
        var connectionString = Environment.GetEnvironmentVariable(ConnectionStringVariable)
                               ?? throw new InvalidOperationException($"{ConnectionStringVariable} is not set.");
        var builder = new NpgsqlDataSourceBuilder(connectionString);
        builder.ConnectionStringBuilder.MinPoolSize = minPoolSize;
        builder.ConnectionStringBuilder.MaxPoolSize = maxPoolSize;
        builder.EnableDynamicJson();
        return builder.Build();
    }
}
