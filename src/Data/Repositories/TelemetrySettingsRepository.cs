/*
 * Stores the telemetry settings as one JSON value in a key/value Settings table and changes them
 * by optimistic read-modify-write. Every public mutator passes a function to Mutate. Mutate reads
 * the current value or the default, applies the function, and writes the result only if the stored
 * JSON still equals what was read, trying up to three times. A function that returns null means
 * nothing needs changing, and the mutator then reports false without writing.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Telemetry;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories;

public sealed class TelemetrySettingsRepository : ITelemetrySettingsRepository
{
    private readonly IDbContextFactory<CommonDbContext> _contextFactory;
    private const string TelemetryConfigKey = "telemetry_config";
    private const string MdsscTelemetryConfigKey = "mdssc_telemetry_config";
    private const int MaxConcurrencyAttempts = 3;
    /// <summary>
    /// A shared instance returned whenever no setting is stored. Mutators copy its collector list
    /// before changing it, so this object itself is never altered.
    /// </summary>
    private static readonly MdsscTelemetrySettings Default = new()
    {
        Enabled = false,
        Collectors = Array.Empty<MdsscTelemetryCollector>()
    };

    public TelemetrySettingsRepository(IDbContextFactory<CommonDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<MdsscTelemetrySettings> GetSettings(CancellationToken cancellationToken)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var setting = await context.Settings.AsNoTracking().SingleOrDefaultAsync(s => s.Key == MdsscTelemetryConfigKey, cancellationToken);
        // A missing row, an empty value or a JSON null all fall back to Default; malformed JSON
        // throws.
        return Deserialize(setting?.Value) ?? Default;
    }

    /// <summary>
    /// This change never returns null, so it always attempts a write; Mutate's success flag is not
    /// passed back to the caller.
    /// </summary>
    public Task SetEnabled(bool enabled, CancellationToken cancellationToken) =>
        Mutate(s => s with { Enabled = enabled }, cancellationToken);

    public Task<bool> SetOpswatEnabled(bool enabled, CancellationToken cancellationToken) =>
        Mutate(settings =>
        {
            // Works on a copy, so the array inside the read settings, possibly the shared Default,
            // is never changed in place.
            var items = settings.Collectors.ToArray();
            // Only the first Opswat collector is toggled. True is returned even when its flag
            // already had the requested value.
            var index = Array.FindIndex(items, c => c.Type == TelemetryCollectorType.Opswat);
            if (index < 0)
            {
                return null;
            }

            items[index] = items[index] with { Enabled = enabled };
            return settings with { Collectors = items };
        }, cancellationToken);

    public Task<bool> EnsureDefaultOpswatCollector(string endpointUrl, string protocol, CancellationToken cancellationToken) =>
        Mutate(settings =>
        {
            // Any existing Opswat collector, whatever its endpoint, blocks the add. Otherwise a
            // disabled one with the given endpoint and protocol is appended.
            if (settings.Collectors.Any(c => c.Type == TelemetryCollectorType.Opswat))
            {
                return null;
            }

            var items = settings.Collectors.ToArray();
            var defaultCollector = new MdsscTelemetryCollector
            {
                Type = TelemetryCollectorType.Opswat,
                Enabled = false,
                EndpointUrl = endpointUrl,
                Protocol = protocol
            };
            return settings with { Collectors = [.. items, defaultCollector] };
        }, cancellationToken);

    public Task<bool> AddCollector(MdsscTelemetryCollector collector, CancellationToken cancellationToken) =>
        Mutate(settings =>
        {
            // The endpoint URL acts as the collector key, so a second collector with the same URL
            // is rejected.
            if (settings.Collectors.Any(c => SameEndpoint(c, collector)))
            {
                return null;
            }

            var items = settings.Collectors.ToArray();
            return settings with { Collectors = [.. items, collector] };
        }, cancellationToken);

    public Task<bool> UpdateCollector(MdsscTelemetryCollector collector, CancellationToken cancellationToken) =>
        Mutate(settings =>
        {
            var items = settings.Collectors.ToArray();
            var index = Array.FindIndex(items, c => SameEndpoint(c, collector));
            if (index < 0)
            {
                return null;
            }

            // Replaces the matching entry wholesale, including its type and enabled flag.
            items[index] = collector;
            return settings with { Collectors = items };
        }, cancellationToken);

    public Task<bool> RemoveCollector(string endpointUrl, CancellationToken cancellationToken) =>
        Mutate(settings =>
        {
            var items = settings.Collectors.Where(c => c.EndpointUrl != endpointUrl).ToArray();
            // Equal lengths mean no URL matched. For example, three collectors with one match
            // leave two, so the shorter list is written; with no match three remain and false is
            // returned.
            return items.Length == settings.Collectors.Count ? null : settings with { Collectors = items };
        }, cancellationToken);

    // Read, mutate, write back; retries on concurrent writes. The UPDATE conditions on the value that was read.
    private async Task<bool> Mutate(Func<MdsscTelemetrySettings, MdsscTelemetrySettings?> mutate, CancellationToken cancellationToken)
    {
        // Each attempt opens a new context and rereads, so a retry sees the other writer's
        // committed value. After three lost attempts the loop ends and false is returned.
        for (var attempt = 0; attempt < MaxConcurrencyAttempts; attempt++)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            var setting = await context.Settings.SingleOrDefaultAsync(s => s.Key == MdsscTelemetryConfigKey, cancellationToken);
            var settings = Deserialize(setting?.Value) ?? Default;
            var updated = mutate(settings);
            if (updated == null)
            {
                return false;
            }

            var json = JsonSerializer.Serialize(updated);

            if (setting == null)
            {
                // No row yet: the first write creates it; a failed create is retried from a fresh read.
                context.Settings.Add(new Settings { Key = MdsscTelemetryConfigKey, Value = json });
            }
            else
            {
                // The conditional UPDATE matches on the value as read. The tracked row keeps that
                // value, so SaveChanges below does not write it again without the condition.
                var originalValue = setting.Value;
                // Single conditional UPDATE on the value that was read; no row matched means another
                // writer got there first, so retry from a fresh read.
                var rows = await context.Settings
                    .Where(s => s.Key == MdsscTelemetryConfigKey && s.Value == originalValue)
                    .ExecuteUpdateAsync(s => s.SetProperty(field => field.Value, json), cancellationToken);
                if (rows == 0)
                {
                    continue;
                }
            }

            try
            {
                await context.SaveChangesAsync(cancellationToken);
            }
            catch (Exception ex) when (ex is DbUpdateConcurrencyException or DbUpdateException)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    private static MdsscTelemetrySettings? Deserialize(string? value) =>
        string.IsNullOrEmpty(value) ? null : JsonSerializer.Deserialize<MdsscTelemetrySettings>(value);

    /// <summary>
    /// Plain string equality is ordinal and case-sensitive, so URLs that differ only in case count
    /// as different endpoints.
    /// </summary>
    private static bool SameEndpoint(MdsscTelemetryCollector left, MdsscTelemetryCollector right) =>
        left.EndpointUrl == right.EndpointUrl;
}
