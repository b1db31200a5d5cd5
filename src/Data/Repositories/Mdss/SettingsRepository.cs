/*
 * Reads and writes application settings stored as key/value rows in a Settings table, with one
 * constant key per kind of setting, plus a raw PostgreSQL query for the server version. Each
 * method creates and disposes its own short-lived context from one of two factories, so no tracked
 * state is shared between calls. Reads are untracked, and updates re-attach the untracked entity
 * with Update before saving. The single encryption-key read, the plain inserts and the
 * single-user-session calls use the common context. Tenant-wide checks, the null-tenant insert,
 * tenant moves and deletes, deployment type, version and telemetry use the cross-tenant one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class SettingsRepository : ISettingsRepository
{
    #region Variables

    /// <summary>
    /// Values matched against the Key column. Several rows may share a key, which is why the
    /// single-value reads choose one by Id.
    /// </summary>
    private const string DeploymentTypeKey = "deployment_type";
    private const string EncryptionKeyKey = "encryption_key";
    private const string SingleUserSessionKey = "single_user_session";
    private const string TelemetryConfigKey = "telemetry_config";

    private readonly IDbContextFactory<CommonDbContext> _contextFactory;
    private readonly IDbContextFactory<CrossTenantCommonDbContext> _crossTenantContextFactory;
    /// <summary>
    /// Holds no interpolation holes, so EF sends it as literal SQL with no parameters. The
    /// "Version" alias must match the PostgreSqlVersion property for the row to map.
    /// </summary>
    private readonly FormattableString DatabaseVersionSqlCommand;

    #endregion

    #region Constructor

    public SettingsRepository(IDbContextFactory<CommonDbContext> contextFactory, IDbContextFactory<CrossTenantCommonDbContext> crossTenantContextFactory)
    {
        _contextFactory = contextFactory;
        _crossTenantContextFactory = crossTenantContextFactory;
        DatabaseVersionSqlCommand = $"SELECT current_setting('server_version') AS \"Version\"";
    }

    #endregion

    #region ISettingsRepository Members

    public async Task<PostgreSqlVersion?> GetDatabaseVersion(CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);
        // SqlQuery output is composable, so EF wraps the raw SELECT as a subquery before applying
        // the ordering and the first-row limit. current_setting yields one row, so the ordering
        // changes nothing.
        return await context.Database
                            .SqlQuery<PostgreSqlVersion>(DatabaseVersionSqlCommand)
                            .AsNoTracking()
                            .OrderByDescending(s => s.Version)
                            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<Settings?> GetDeploymentType(CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);
        // Ordering by Id descending picks the row with the greatest Id string. Ids written by
        // CreateVersion7 begin with a millisecond timestamp in hex, so among such rows the latest
        // insert wins.
        return await context.Settings.Where(s => s.Key == DeploymentTypeKey)
                                     .AsNoTracking()
                                     .OrderByDescending(s => s.Id)
                                     .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<Settings?> GetEncryptionKey(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Settings.Where(s => s.Key == EncryptionKeyKey)
                                     .AsNoTracking()
                                     .OrderByDescending(s => s.Id)
                                     .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<bool> HasAnyEncryptionKey(CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);
        // Unlike GetEncryptionKey, this checks through the cross-tenant context, and a matching
        // row with any TenantId yields true.
        return await context.Settings.Where(s => s.Key == EncryptionKeyKey)
                                     .AsNoTracking()
                                     .AnyAsync(cancellationToken);
    }

    public async Task<bool> HasNullTenantEncryptionKey(CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);
        // Only a row with a null TenantId counts, the kind AddNullEncryptionKey writes.
        return await context.Settings.Where(s => s.Key == EncryptionKeyKey && s.TenantId == null)
                                     .AsNoTracking()
                                     .AnyAsync(cancellationToken);
    }

    public async Task<bool> AddEncryptionKey(string value, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var settings = new Settings
        {
                Id = Guid.CreateVersion7().ToString(),
                Key = EncryptionKeyKey,
                Value = value,
        };
        context.Settings.Add(settings);
        int affectedRows = await context.SaveChangesAsync(cancellationToken);
        // A single insert reports one affected row, so true means the row was written; a database
        // failure throws instead of returning false.
        return affectedRows > 0;
    }

    public async Task<bool> UpdateEncryptionKey(string value, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // GetEncryptionKey opens its own context and returns an untracked entity, which must be
        // attached here before saving. A missing key returns false rather than inserting one.
        var encryptionKeySetting = await GetEncryptionKey(cancellationToken);
        if (encryptionKeySetting is null)
        {
            return false;
        }

        encryptionKeySetting.Value = value;
        // Update attaches the detached entity and marks every property modified, so the save
        // rewrites the whole row by its Id.
        context.Settings.Update(encryptionKeySetting);

        int affectedRows = await context.SaveChangesAsync(cancellationToken);
        return affectedRows > 0;
    }

    public async Task<bool> UpdateEncryptionKeyTenantId(string oldTenantId, string newTenantId, CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);

        // ExecuteUpdateAsync issues one UPDATE statement without loading or tracking entities, and
        // it moves every encryption-key row of the old tenant. Zero matches returns false.
        var affectedRows = await context.Settings.Where(s => s.Key == EncryptionKeyKey && s.TenantId == oldTenantId)
                                                 .ExecuteUpdateAsync(setters => setters.SetProperty(settings => settings.TenantId, newTenantId), cancellationToken);
        return affectedRows > 0;
    }

    public async Task<bool> DeleteEncryptionKeyByTenantId(string tenantId, CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);

        // Deletes all encryption-key rows of the tenant in one statement, bypassing the change
        // tracker; false when none matched.
        var affectedRows = await context.Settings.Where(s => s.Key == EncryptionKeyKey && s.TenantId == tenantId)
                                                 .ExecuteDeleteAsync(cancellationToken);
        return affectedRows > 0;
    }

    public async Task<bool> AddSingleUserSession(bool value, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // JSON serialization stores the bool as the text true or false, the form
        // GetSingleUserSession tries first.
        var settings = new Settings
        {
                Id = Guid.CreateVersion7().ToString(),
                Key = SingleUserSessionKey,
                Value = System.Text.Json.JsonSerializer.Serialize(value),
        };
        context.Settings.Add(settings);
        int affectedRows = await context.SaveChangesAsync(cancellationToken);
        return affectedRows > 0;
    }

    public async Task<bool> UpdateSingleUserSession(bool value, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Same detached-entity pattern as UpdateEncryptionKey: no stored row means false, not an
        // insert.
        var settings = await GetSingleUserSessionSettings(cancellationToken);
        if (settings is null)
        {
            return false;
        }

        settings.Value = System.Text.Json.JsonSerializer.Serialize(value);
        context.Settings.Update(settings);

        int affectedRows = await context.SaveChangesAsync(cancellationToken);
        return affectedRows > 0;
    }

    /// <summary>
    /// Writes an encryption-key row with an explicitly null TenantId through the cross-tenant
    /// context, the row HasNullTenantEncryptionKey looks for.
    /// </summary>
    public async Task<bool> AddNullEncryptionKey(string value, CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);

        var settings = new Settings
        {
                Id = Guid.CreateVersion7().ToString(),
                Key = EncryptionKeyKey,
                Value = value,
                TenantId = null,
        };
        context.Settings.Add(settings);
        int affectedRows = await context.SaveChangesAsync(cancellationToken);
        return affectedRows > 0;
    }

    public async Task<Settings?> GetSingleUserSessionSettings(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Settings.Where(s => s.Key == SingleUserSessionKey)
                                     .AsNoTracking()
                                     .OrderByDescending(s => s.Id)
                                     .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<bool> GetSingleUserSession(CancellationToken cancellationToken = default)
    {
        var settings = await GetSingleUserSessionSettings(cancellationToken);
        // A missing row and a null Value both read as false.
        if (settings?.Value is null)
        {
            return false;
        }

        // Try to deserialize as JSON first
        try
        {
            // Accepts only JSON literals: "true" gives true. "True" throws JsonException, then
            // bool.TryParse, which ignores case, returns true. A value such as "1" fails both and
            // yields false.
            return System.Text.Json.JsonSerializer.Deserialize<bool>(settings.Value);
        }
        catch (JsonException)
        {
            // Fallback: Value might be stored as plain string "true" or "false"
            if (bool.TryParse(settings.Value, out var parsedValue))
            {
                return parsedValue;
            }

            // If parsing fails, return default value
            return false;
        }
    }

    public async Task<TelemetryConfig> GetTelemetryConfig(CancellationToken cancellationToken = default)
    {
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);

        // SingleOrDefaultAsync expects at most one telemetry row. A second matching row makes it
        // throw InvalidOperationException rather than pick one.
        var settings = await context.Settings.Where(s => s.Key == TelemetryConfigKey)
                                             .AsNoTracking()
                                             .SingleOrDefaultAsync(cancellationToken);

        // An empty or whitespace Value gives the default config without attempting to deserialize.
        if (settings?.Value == null || string.IsNullOrWhiteSpace(settings.Value))
        {
            return DefaultTelemetryConfig;
        }

        try
        {
            var config = System.Text.Json.JsonSerializer.Deserialize<TelemetryConfig>(settings.Value);
            // The JSON text null deserializes to null, which also maps to the default.
            return config ?? DefaultTelemetryConfig;
        }
        catch (JsonException)
        {
            // Malformed JSON is swallowed and the default returned, so telemetry reads as disabled
            // rather than failing the caller.
            return DefaultTelemetryConfig;
        }
    }

    public async Task UpdateTelemetryConfig(TelemetryConfig telemetryConfig, CancellationToken cancellationToken = default)
    {
        // The cross-tenant context, as GetTelemetryConfig reads it: one row for all tenants.
        await using var context = await _crossTenantContextFactory.CreateDbContextAsync(cancellationToken);

        var telemetryConfigJson = System.Text.Json.JsonSerializer.Serialize(telemetryConfig);

        // Read untracked, so the else branch must re-attach the row with Update. A duplicate row
        // makes SingleOrDefaultAsync throw before anything is written.
        var existingConfig = await context.Settings.Where(s => s.Key == TelemetryConfigKey)
                                                   .AsNoTracking()
                                                   .SingleOrDefaultAsync(cancellationToken);

        if (existingConfig == null)
        {
            // The new row gets a random GUID Id. Lookups go by key alone, so Id order plays no
            // part for this setting.
            context.Settings.Add(new Settings { Id = Guid.NewGuid().ToString(), Key = TelemetryConfigKey, Value = telemetryConfigJson });
        }
        else
        {
            existingConfig.Value = telemetryConfigJson;
            context.Settings.Update(existingConfig);
        }

        // The affected-row count is discarded, so failures surface only as exceptions.
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Expression-bodied, so each access builds a new instance, and a caller changing the returned
    /// config never alters the default others receive.
    /// </summary>
    private static TelemetryConfig DefaultTelemetryConfig => new()
    {
            IsEnabled = false,
            AutoInstrumentation = false,
            OptelCollectors = []
    };

    #endregion
}
