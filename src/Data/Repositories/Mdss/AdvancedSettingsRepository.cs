/*
 * Stores two global configuration objects, lowside and highside, as JSON text in rows of the
 * Settings table, one row per key constant. The two sets of methods mirror each other. A getter
 * reads the row and deserializes it. A setter serializes and then inserts or overwrites. A disable
 * method rewrites only the Enabled flag of the stored record. Every method opens its own context
 * from the factory and disposes it before returning, so no tracked state carries between calls.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class AdvancedSettingsRepository(IDbContextFactory<CommonDbContext> contextFactory)
    : IAdvancedSettingsRepository
{
    /// <summary>
    /// These keys tie each configuration type to its Settings row, so changing one leaves the row
    /// stored under the old value unread.
    /// </summary>
    private const string LowsideKey = "global_lowside_configuration";
    private const string HighsideKey = "global_highside_configuration";

    /// <summary>
    /// Returns null when no row has the lowside key, and AsNoTracking suits a read-only lookup.
    /// Malformed JSON makes Deserialize throw, and the exception reaches the caller.
    /// </summary>
    public async Task<GlobalLowsideConfiguration?> GetGlobalLowsideConfiguration(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var settings = await context.Settings
            .AsNoTracking()
            .Where(s => s.Key == LowsideKey)
            .FirstOrDefaultAsync(cancellationToken);

        return settings == null ? null : JsonSerializer.Deserialize<GlobalLowsideConfiguration>(settings.Value);
    }

    /// <summary>
    /// Works as an upsert. The lookup is tracked so an existing row can be edited in place, and
    /// otherwise a new row is added. Returns true when SaveChanges reports at least one written
    /// row.
    /// </summary>
    public async Task<bool> SetGlobalLowsideConfiguration(GlobalLowsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var existing = await context.Settings
            .Where(s => s.Key == LowsideKey)
            .FirstOrDefaultAsync(cancellationToken);

        var json = JsonSerializer.Serialize(configuration);

        if (existing == null)
        {
            // New rows get a version 7 GUID, which is time ordered, stored in its string form.
            context.Settings.Add(new jalridex.mdss.database.common.Settings
            {
                Id = Guid.CreateVersion7().ToString(),
                Key = LowsideKey,
                Value = json
            });
        }
        else
        {
            existing.Value = json;
            // Update marks the whole entity modified, so the save issues an UPDATE even when the
            // new JSON equals the stored value.
            context.Settings.Update(existing);
        }

        var affected = await context.SaveChangesAsync(cancellationToken);
        return affected > 0;
    }

    /// <summary>
    /// Returns false without saving when the row is missing or its JSON deserializes to null, for
    /// example the literal null.
    /// </summary>
    public async Task<bool> DisableGlobalLowsideConfiguration(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var existing = await context.Settings
            .Where(s => s.Key == LowsideKey)
            .FirstOrDefaultAsync(cancellationToken);

        if (existing == null) return false;

        var configuration = JsonSerializer.Deserialize<GlobalLowsideConfiguration>(existing.Value);
        if (configuration == null) return false;

        // The with expression copies the record with Enabled set to false, so every other stored
        // field is kept before the copy overwrites the old JSON.
        existing.Value = JsonSerializer.Serialize(configuration with { Enabled = false });
        context.Settings.Update(existing);

        var affected = await context.SaveChangesAsync(cancellationToken);
        return affected > 0;
    }

    /// <summary>
    /// Highside counterpart of the lowside getter, reading the row under HighsideKey.
    /// </summary>
    public async Task<GlobalHighsideConfiguration?> GetGlobalHighsideConfiguration(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var settings = await context.Settings
            .AsNoTracking()
            .Where(s => s.Key == HighsideKey)
            .FirstOrDefaultAsync(cancellationToken);

        return settings == null ? null : JsonSerializer.Deserialize<GlobalHighsideConfiguration>(settings.Value);
    }

    public async Task<bool> SetGlobalHighsideConfiguration(GlobalHighsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var existing = await context.Settings
            .Where(s => s.Key == HighsideKey)
            .FirstOrDefaultAsync(cancellationToken);

        var json = JsonSerializer.Serialize(configuration);

        if (existing == null)
        {
            context.Settings.Add(new jalridex.mdss.database.common.Settings
            {
                Id = Guid.CreateVersion7().ToString(),
                Key = HighsideKey,
                Value = json
            });
        }
        else
        {
            existing.Value = json;
            context.Settings.Update(existing);
        }

        var affected = await context.SaveChangesAsync(cancellationToken);
        return affected > 0;
    }

    /// <summary>
    /// Behaves like the lowside disable: false if the row is missing or deserializes to null,
    /// otherwise Enabled is cleared and saved.
    /// </summary>
    public async Task<bool> DisableGlobalHighsideConfiguration(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var existing = await context.Settings
            .Where(s => s.Key == HighsideKey)
            .FirstOrDefaultAsync(cancellationToken);

        if (existing == null) return false;

        var configuration = JsonSerializer.Deserialize<GlobalHighsideConfiguration>(existing.Value);
        if (configuration == null) return false;

        existing.Value = JsonSerializer.Serialize(configuration with { Enabled = false });
        context.Settings.Update(existing);

        var affected = await context.SaveChangesAsync(cancellationToken);
        return affected > 0;
    }
}
