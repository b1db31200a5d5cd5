/*
 * Keeps global label keys and the package labels that refer to them in step. Each public method
 * opens its own context from the factory and disposes it when done. Creates and updates first
 * require options for a Dropdown key. An update that changes a key's value type rewrites each
 * matching package label with a default for the new type. A delete is refused for a missing or
 * system-defined key, and strips that key's labels from packages before the key row goes. Package
 * labels are a list column, read back and matched in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Helpers.Packages;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Repositories;

public sealed class GlobalLabelKeysRepository : IGlobalLabelKeysRepository
{
    private readonly IDbContextFactory<Data.Contexts.DbContext>  _contextFactory;
    private readonly ITenantProvider _tenantProvider;
    /// <summary>
    /// Every log call goes through ?., so leaving the logger null just turns logging off.
    /// </summary>
    private readonly ILogger<GlobalLabelKeysRepository>? _logger;

    public GlobalLabelKeysRepository(
        IDbContextFactory<Data.Contexts.DbContext>  contextFactory,
        ITenantProvider tenantProvider,
        ILogger<GlobalLabelKeysRepository>? logger = null)
    {
        _contextFactory = contextFactory;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    public async Task<List<GlobalLabelKey>> GetAllGlobalLabelKeys(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Entities come back untracked and sorted by name, so edits to them are not saved by this
        // context.
        return await context.GlobalLabelKeys
            .AsNoTracking()
            .OrderBy(x => x.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<GlobalLabelKey?> GetGlobalLabelKeyById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Returns null when no key has this id.
        return await context.GlobalLabelKeys
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    public async Task<GlobalLabelKey?> GetGlobalLabelKeyByName(string name, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.GlobalLabelKeys
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Name == name, cancellationToken);
    }

    public async Task CreateGlobalLabelKey(GlobalLabelKey globalKey, CancellationToken cancellationToken = default)
    {
        // Runs before a context is opened, so an invalid dropdown throws without touching the
        // database.
        ValidateDropdownOptions(globalKey.ValueType, globalKey.Options);

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        context.GlobalLabelKeys.Add(globalKey);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateGlobalLabelKey(GlobalLabelKey globalKey, CancellationToken cancellationToken = default)
    {
        ValidateDropdownOptions(globalKey.ValueType, globalKey.Options);

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Tracked, because the registered contexts do not track by default and the edits below
        // are saved through it.
        var existingKey = await context.GlobalLabelKeys
            .AsTracking()
            .FirstOrDefaultAsync(x => x.Id == globalKey.Id, cancellationToken);

        if (existingKey is null)
        {
            throw new InvalidOperationException($"Global label key {globalKey.Id} was not found.");
        }

        // This check compares the stored key with the incoming one before any field is copied, so
        // an exception here leaves the row unchanged.
        SystemLabelKeysHelper.ValidateSystemKeyUpdate(existingKey, globalKey);

        // Kept because ValueType is overwritten below, and the comparison after the save needs the
        // old value.
        var originalValueType = existingKey.ValueType;

        // Only description, value type, options and timestamp are copied; Id and Name keep their
        // stored values.
        existingKey.Description = globalKey.Description;
        existingKey.ValueType = globalKey.ValueType;
        // A null options list is stored as an empty list.
        existingKey.Options = globalKey.Options ?? new List<string>();
        existingKey.Updated = DateTime.UtcNow;

        // The key is saved before package labels are rewritten, because GetDefaultValueForType
        // reads the key back from the database to pick the first dropdown option and must see the
        // new options.
        await context.SaveChangesAsync(cancellationToken);

        // Ordinal comparison, so a change from "date" to "Date" counts as a type change and
        // rewrites labels.
        if (!string.Equals(originalValueType, globalKey.ValueType, StringComparison.Ordinal))
        {
            await UpdatePackageLabelsForValueTypeChange(context, globalKey.Id, globalKey.ValueType, cancellationToken);
        }
    }

    public async Task DeleteGlobalLabelKey(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // A missing id also fails this check, so it throws with the same message.
        if (!await CanDeleteGlobalLabelKeyInternal(context, id, cancellationToken))
        {
            throw new InvalidOperationException($"Global key {id} cannot be deleted because it is a protected system key.");
        }

        // Labels are removed and saved first, so no package keeps a label that points at the
        // deleted key.
        var removed = await RemovePackageLabelsForGlobalKey(context, id, cancellationToken);
        if (removed > 0)
        {
            _logger?.LogInformation("Removed {RemovedCount} package labels referencing global key {GlobalKeyId}", removed, id);
        }

        // ExecuteDeleteAsync sends the DELETE straight to the database without the change tracker;
        // no matching row means nothing is deleted.
        await context.GlobalLabelKeys
            .Where(x => x.Id == id)
            .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task<bool> IsGlobalLabelKeyInUse(string globalKeyId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Loads the label list of every labelled package and scans in memory, returning at the
        // first label whose key matches.
        var labelLists = await context.Package
            .AsNoTracking()
            .Where(p => p.Labels != null && p.Labels.Count > 0)
            .Select(p => p.Labels)
            .ToListAsync(cancellationToken);

        foreach (var labels in labelLists)
        {
            if (labels != null && labels.Any(l => l.Key == globalKeyId))
            {
                return true;
            }
        }

        return false;
    }

    public async Task<bool> CanDeleteGlobalLabelKey(string globalKeyId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await CanDeleteGlobalLabelKeyInternal(context, globalKeyId, cancellationToken);
    }

    public async Task CheckAndDeleteOrphanedGlobalKey(string globalKeyId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // This check opens its own separate context through the public method.
        if (await IsGlobalLabelKeyInUse(globalKeyId, cancellationToken))
        {
            return; // still referenced
        }

        // A key that no longer exists also returns here, so calling this for an already deleted id
        // does nothing.
        if (!await CanDeleteGlobalLabelKeyInternal(context, globalKeyId, cancellationToken))
        {
            return; // protected - don't delete
        }

        _logger?.LogInformation("Deleting orphaned global label key {GlobalKeyId}", globalKeyId);

        await context.GlobalLabelKeys
            .Where(x => x.Id == globalKeyId)
            .ExecuteDeleteAsync(cancellationToken);
    }

    private async Task<bool> CanDeleteGlobalLabelKeyInternal(Data.Contexts.DbContext context, string globalKeyId, CancellationToken cancellationToken)
    {
        var key = await context.GlobalLabelKeys
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == globalKeyId, cancellationToken);

        if (key is null)
        {
            return false;
        }

        // Protection is decided by the key's name, not its id. The warning is logged even when
        // this is reached from CanDeleteGlobalLabelKey as a plain query.
        if (SystemLabelKeysHelper.IsSystemDefinedKey(key.Name))
        {
            _logger?.LogWarning("Attempted to delete protected system key {GlobalKeyId} ({KeyName})", globalKeyId, key.Name);
            return false;
        }

        return true;
    }

    private static void ValidateDropdownOptions(string valueType, List<string>? options)
    {
        // Only the exact ordinal "Dropdown" is checked; "dropdown" or any other type may carry any
        // options, including none.
        if (string.Equals(valueType, "Dropdown", StringComparison.Ordinal))
        {
            if (options is null || options.Count == 0)
            {
                throw new ArgumentException("Dropdown label keys must have at least one option");
            }
        }
    }

    private async Task UpdatePackageLabelsForValueTypeChange(
        Data.Contexts.DbContext context,
        string globalKeyId,
        string newValueType,
        CancellationToken cancellationToken)
    {
        // With no candidates, no default is computed and nothing is saved.
        var candidateIds = await GetIdsOfPackagesWithLabelKey(context, globalKeyId, cancellationToken);

        if (candidateIds.Count == 0)
        {
            return;
        }

        // One default is computed and shared by every rewritten label.
        var defaultValue = await GetDefaultValueForType(context, newValueType, globalKeyId, cancellationToken);

        var now = DateTime.UtcNow;
        var modified = false;

        foreach (var id in candidateIds)
        {
            // One query per candidate id; this entity is the one the later save writes.
            var package = await context.Package.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
            if (package?.Labels is null)
            {
                continue;
            }

            var changed = false;

            // Every label in the package with this key is rewritten, not only the first.
            for (int i = 0; i < package.Labels.Count; i++)
            {
                if (package.Labels[i].Key == globalKeyId)
                {
                    var updated = package.Labels[i];
                    updated.ValueType = newValueType;
                    updated.Value = defaultValue;
                    updated.Updated = now;
                    package.Labels[i] = updated;
                    changed = true;
                }
            }

            if (changed)
            {
                // The list is changed in place, so EF is told that the jsonb column changed.
                context.Entry(package).Property(p => p.Labels).IsModified = true;
                modified = true;
            }
        }

        // A single save writes all changed packages together.
        if (modified)
        {
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    private async Task<long> RemovePackageLabelsForGlobalKey(Data.Contexts.DbContext context, string globalKeyId, CancellationToken cancellationToken)
    {
        var candidateIds = await GetIdsOfPackagesWithLabelKey(context, globalKeyId, cancellationToken);

        if (candidateIds.Count == 0)
        {
            return 0;
        }

        var modifiedPackages = 0L;

        foreach (var id in candidateIds)
        {
            var package = await context.Package.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
            if (package?.Labels is null)
            {
                continue;
            }

            var originalCount = package.Labels.Count;
            package.Labels.RemoveAll(l => l.Key == globalKeyId);

            // A drop in count is how a removal is detected; packages with no matching label are
            // left unmarked.
            if (package.Labels.Count != originalCount)
            {
                context.Entry(package).Property(p => p.Labels).IsModified = true;
                // Counts packages, not labels: a package holding the key twice adds 1.
                modifiedPackages++;
            }
        }

        if (modifiedPackages > 0)
        {
            await context.SaveChangesAsync(cancellationToken);
        }

        return modifiedPackages;
    }

    // The labels are a jsonb list that EF cannot search by key, so the labels of labelled
    // packages are read and matched here.
    private static async Task<List<string>> GetIdsOfPackagesWithLabelKey(Data.Contexts.DbContext context, string globalKeyId, CancellationToken cancellationToken)
    {
        var labelled = await context.Package
            .AsNoTracking()
            .Where(p => p.Labels != null && p.Labels.Count > 0)
            .Select(p => new { p.Id, p.Labels })
            .ToListAsync(cancellationToken);

        // Labels is not null here because the query kept only packages with labels.
        return labelled.Where(p => p.Labels!.Any(l => l.Key == globalKeyId)).Select(p => p.Id).ToList();
    }

    private static async Task<string> GetDefaultValueForType(
        Data.Contexts.DbContext context,
        string valueType,
        string? globalKeyId,
        CancellationToken cancellationToken)
    {
        // A Dropdown default is the key's first stored option; with options ["High", "Low"] every
        // rewritten label gets "High", and with no options it gets an empty string.
        if (string.Equals(valueType, "Dropdown", StringComparison.Ordinal) && !string.IsNullOrEmpty(globalKeyId))
        {
            var key = await context.GlobalLabelKeys
                .AsNoTracking()
                .FirstOrDefaultAsync(k => k.Id == globalKeyId, cancellationToken);

            return key?.Options is { Count: > 0 } ? key.Options[0] : string.Empty;
        }

        // "Date" gives the current UTC time in round-trip "o" format. The Dropdown arm is reached
        // only when the key id is null or empty. Any other type gets an empty string.
        return valueType switch
        {
            "Date" => DateTime.UtcNow.ToString("o"),
            "Dropdown" => string.Empty, // dropdown without available options
            _ => string.Empty
        };
    }
}
