/*
 * Stores and queries package rows through Entity Framework Core, opening a fresh context from the
 * factory for every call so no tracked state carries between methods. Whole-package writes go
 * through CreatePackage, which first tries UpdatePackage (load, merge with PackageHelper, save
 * under a retry policy) and inserts only when nothing was updated, falling back to an update if a
 * concurrent insert wins. Labels and repository references are lists on the package that are
 * edited in memory and then flagged as modified before saving. Label and package deletions pass
 * each removed key to the optional global label key repository after saving. Scan cleanup walks
 * packages in Id order in batches under a process-wide semaphore, dropping the scan id and
 * deleting packages left with neither repositories nor labels.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Helpers.Packages;
using jalridex.mdcs.common;
using Mddso.Common.Models.Packages;
using Polly;
using Polly.Retry;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Repository for managing Package entities in the database
/// </summary>
public sealed class PackageRepository : IPackageRepository
{
    /// <summary>
    /// Each method creates and disposes its own context from this factory, so contexts are never
    /// shared across calls or threads.
    /// </summary>
    private readonly IDbContextFactory<DbContext> contextFactory;
    private readonly ITenantProvider tenantProvider;
    /// <summary>
    /// Optional; when null, package and label deletions skip the orphaned global key check.
    /// </summary>
    private readonly IGlobalLabelKeysRepository? globalLabelKeysRepo;
    /// <summary>
    /// Optional; every log call uses the null-conditional operator, so a null logger only silences
    /// logging.
    /// </summary>
    private readonly ILogger<PackageRepository>? logger;

    /// <summary>
    /// Static, so it is shared by every instance in the process; with a count of 1, only one
    /// CleanupPackagesForDeletedScan runs at a time, while the other methods never wait on it.
    /// </summary>
    public static readonly SemaphoreSlim CleanupSemaphore = new(1, 1);

    /// <summary>
    /// Only the context factory and tenant provider are required; the label key repository and
    /// logger may be omitted.
    /// </summary>
    public PackageRepository(
        IDbContextFactory<DbContext> contextFactory,
        ITenantProvider tenantProvider,
        IGlobalLabelKeysRepository? globalLabelKeysRepo = null,
        ILogger<PackageRepository>? logger = null)
    {
        this.contextFactory = contextFactory;
        this.tenantProvider = tenantProvider;
        this.globalLabelKeysRepo = globalLabelKeysRepo;
        this.logger = logger;
    }

    /// <summary>
    /// Upserts a package: update first, insert when nothing was updated, and if the insert throws
    /// DbUpdateException, try the update once more. Validation runs before any database access, so
    /// bad input throws ArgumentException without side effects.
    /// </summary>
    public async Task CreatePackage(Package package, CancellationToken cancellationToken = default)
    {
        ValidatePackage(package);

        // UpdatePackage returns false both when no row has this Id and when the save wrote zero
        // rows; either case falls through to the insert.
        var updated = await UpdatePackage(package, cancellationToken);
        if (updated)
        {
            return; // Package was updated, no need to insert
        }

        try
        {
            await InsertPackage(package, cancellationToken);
        }
        catch (DbUpdateException ex)
        {
            // Another writer inserted the package between the update and the insert; retry as an update.
            logger?.LogWarning(ex, "Insert race detected for package {PackageId}; retrying as update", package.Id);
            // If the second update still finds nothing to update, the insert's own
            // DbUpdateException is rethrown unchanged.
            if (!await UpdatePackage(package, cancellationToken))
            {
                throw; // rethrow if merge still fails
            }
        }
    }

    /// <summary>
    /// Returns null when no row matches; the entity is untracked, so changing it does not affect
    /// the database.
    /// </summary>
    public async Task<Package?> GetPackageById(string id, CancellationToken cancellationToken = default)
    {
        ValidateId(id, nameof(id));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Package
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    /// <summary>
    /// Matches on Uid instead of Id; with no ordering, FirstOrDefault gives no guarantee which row
    /// is returned if several share a Uid.
    /// </summary>
    public async Task<Package?> GetPackageByUid(string uid, CancellationToken cancellationToken = default)
    {
        ValidateId(uid, nameof(uid));
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Package.AsNoTracking().FirstOrDefaultAsync(p => p.Uid == uid, cancellationToken);
    }

    /// <summary>
    /// Loads every package into memory, sorted by Name.
    /// </summary>
    public async Task<List<Package>> GetAllPackages(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Package
            .AsNoTracking()
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The expression is handed to EF, so the provider must be able to translate it to SQL; a
    /// predicate it cannot translate fails when the query runs instead of being evaluated in
    /// memory.
    /// </summary>
    public async Task<List<Package>> GetFilteredPackages(Expression<Func<Package, bool>> predicate, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(predicate, nameof(predicate));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Package
            .AsNoTracking()
            .Where(predicate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Loads the stored row, merges the incoming package into it and writes the whole row back.
    /// Returns true only when a row existed and the save reported at least one affected row.
    /// </summary>
    public async Task<bool> UpdatePackage(Package package, CancellationToken cancellationToken = default)
    {
        ValidatePackage(package);

        // The pipeline is rebuilt on every call. Only DbUpdateException triggers a retry, and
        // DbUpdateConcurrencyException counts because it derives from it. After the first try, up
        // to 15 retries follow, with jittered delays that grow exponentially from about 20 ms and
        // never exceed 150 ms.
        var pipeline = new ResiliencePipelineBuilder()
            .AddRetry(new RetryStrategyOptions
            {
                ShouldHandle = new PredicateBuilder().Handle<DbUpdateException>(),
                MaxRetryAttempts = 15,
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                Delay = TimeSpan.FromMilliseconds(20),
                MaxDelay = TimeSpan.FromMilliseconds(150),
                OnRetry = args =>
                {
                    // Logs each retry with the exception that caused it, the attempt number and
                    // the chosen delay.
                    logger?.LogWarning(args.Outcome.Exception,
                        "DB exception ({ExceptionType}) updating package {PackageId}; retry attempt {RetryCount} after {Delay}ms",
                        args.Outcome.Exception?.GetType().Name, package.Id, args.AttemptNumber, args.RetryDelay.TotalMilliseconds);
                    return ValueTask.CompletedTask;
                }
            })
            .Build();

        // Each attempt opens a fresh context and reloads the row, so a retry merges against the
        // latest stored values and RowVersion rather than a stale copy.
        return await pipeline.ExecuteAsync(async ct =>
        {
            await using var context = await contextFactory.CreateDbContextAsync(ct);

            // Tracked query, so the instance is known to the context and can be detached before
            // the replacement is attached.
            var existing = await context.Package.FirstOrDefaultAsync(p => p.Id == package.Id, ct);

            if (existing != null)
            {
                // Detach the loaded entity and save a new object built from the merged values.
                context.Entry(existing).State = EntityState.Detached;

                // MergePackages decides which side wins for each field; the result is copied into
                // a new entity below rather than saved directly.
                var merged = PackageHelper.MergePackages(existing, package);
                // Id, TenantId, Labels, CreatedAt and RowVersion come from the stored row, not the
                // input, so an update cannot change tenant or drop labels set through the label
                // methods; LastUpdated is always refreshed. ReleaseDate gets Utc kind without
                // shifting its clock value, so 10:00 Local is stored as 10:00 Utc, and a null Uid
                // becomes an empty string.
                var toUpdate = new Package
                {
                    Id = existing.Id,
                    TenantId = existing.TenantId,
                    Name = merged.Name,
                    Version = merged.Version,
                    Ecosystem = merged.Ecosystem,
                    Archive = merged.Archive,
                    Executable = merged.Executable,
                    Uid = merged.Uid ?? "",
                    OsName = merged.OsName,
                    OsVersion = merged.OsVersion,
                    PackageType = merged.PackageType,
                    UpToDate = merged.UpToDate,
                    Group = merged.Group,
                    Url = merged.Url,
                    UpdateFrequency = merged.UpdateFrequency,
                    Structured = merged.Structured,
                    Description = merged.Description,
                    Licenses = merged.Licenses,
                    Hashes = merged.Hashes,
                    Vulnerabilities = merged.Vulnerabilities,
                    Dependencies = merged.Dependencies,
                    SupplierName = merged.SupplierName,
                    ReleaseDate = merged.ReleaseDate is { } rd ? DateTime.SpecifyKind(rd, DateTimeKind.Utc) : null,
                    Latest = merged.Latest,
                    Repositories = merged.Repositories,
                    Labels = existing.Labels,
                    CreatedAt = existing.CreatedAt,
                    LastUpdated = DateTime.UtcNow,
                    RowVersion = existing.RowVersion
                };

                // Update marks every property as modified, so the full row is written. The earlier
                // detach keeps the context from tracking two instances with the same key, which
                // Update would reject.
                context.Package.Update(toUpdate);
                var rows = await context.SaveChangesAsync(ct);

                // Zero affected rows makes the method report no update, which CreatePackage takes
                // as the cue to insert.
                if (rows > 0)
                {
                    logger?.LogDebug("Updated package {PackageId} ({Name} {Version})",
                        package.Id, package.Name, package.Version);
                    return true;
                }
                return false;
            }

            // No existing package: caller will INSERT
            return false;
        }, cancellationToken);
    }

    /// <summary>
    /// Deletes the row inside a transaction, then checks each of its label keys for an orphaned
    /// global key. A missing Id is only logged and is not an error.
    /// </summary>
    public async Task DeletePackageById(string id, CancellationToken cancellationToken = default)
    {
        ValidateId(id, nameof(id));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Declared outside the strategy lambda so the keys outlive it; if the strategy reruns the
        // lambda, the list is reassigned from the fresh load.
        List<string> labelKeys = new();

        // The registered contexts retry on failure, so the transaction runs through their execution
        // strategy as one retriable unit.
        await context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // Each attempt of the execution strategy begins its own transaction on the same
            // context.
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
            try
            {
                var packageToDelete = await context.Package
                    .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);

                if (packageToDelete == null)
                {
                    logger?.LogDebug("Package {PackageId} not found for deletion", id);
                    // Returning without a commit lets disposal roll back the unused transaction;
                    // labelKeys stays empty, so no orphan checks run.
                    return;
                }

                // Collect package labels for cleanup
                labelKeys = packageToDelete.Labels?.Select(l => l.Key).ToList() ?? new List<string>();

                context.Package.Remove(packageToDelete);
                await context.SaveChangesAsync(cancellationToken);

                await transaction.CommitAsync(cancellationToken);
                logger?.LogDebug("Deleted package {PackageId} with {LabelsCount} labels", id, labelKeys.Count);
            }
            catch
            {
                // Rolls back, then rethrows so the execution strategy can decide whether to rerun
                // the whole lambda.
                await transaction.RollbackAsync(cancellationToken);
                throw;
            }
        });

        // Check if any orphaned labels need to be cleaned up
        foreach (var labelKey in labelKeys)
        {
            if (globalLabelKeysRepo != null)
            {
                // The orphan check opens its own context, so it runs after the commit, when the
                // deleted package no longer holds the key; a failure there leaves the delete in place.
                await globalLabelKeysRepo.CheckAndDeleteOrphanedGlobalKey(labelKey, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Counts packages whose repository references list the scan. SQL only drops packages without
    /// references; the ScanIds match runs in memory over every remaining row. Example: of three
    /// packages with references, two list "s1" → 2; a package listing "s1" in two references still
    /// counts once.
    /// </summary>
    public async Task<int> CountPackagesForScan(string scanId, CancellationToken cancellationToken = default)
    {
        ValidateId(scanId, nameof(scanId));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var packages = await context.Package
            .AsNoTracking()
            .Where(p => p.Repositories != null && p.Repositories.Count > 0)
            .ToListAsync(cancellationToken);

        return packages.Count(p => p.Repositories!.Any(r => r.ScanIds.Contains(scanId)));
    }

    /// <summary>
    /// Same count, limited to packages with at least one vulnerability; both non-empty conditions
    /// are applied in SQL before the in-memory scan match.
    /// </summary>
    public async Task<int> CountVulnerablePackagesForScan(string scanId, CancellationToken cancellationToken = default)
    {
        ValidateId(scanId, nameof(scanId));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var packages = await context.Package
            .AsNoTracking()
            .Where(p => p.Vulnerabilities != null && p.Vulnerabilities.Count > 0 &&
                        p.Repositories != null && p.Repositories.Count > 0)
            .ToListAsync(cancellationToken);

        return packages.Count(p => p.Repositories!.Any(r => r.ScanIds.Contains(scanId)));
    }

    /// <summary>
    /// Upserts a label by key, compared case-insensitively, and throws InvalidOperationException if
    /// the package is missing. Example: stored "Team" and incoming "team" → the incoming label,
    /// with its own casing, takes the stored label's slot instead of being added beside it.
    /// </summary>
    public async Task AddPackageLabel(string packageId, PackageLabel label, CancellationToken cancellationToken = default)
    {
        ValidateId(packageId, nameof(packageId));
        ValidateLabel(label);

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var package = await context.Package
            .FirstOrDefaultAsync(p => p.Id == packageId, cancellationToken)
            ?? throw new InvalidOperationException($"Package with ID {packageId} not found");

        package.Labels ??= new List<PackageLabel>();

        // FindIndex returns the first match only, so only that label is replaced.
        var index = package.Labels.FindIndex(l => l.Key.Equals(label.Key, StringComparison.OrdinalIgnoreCase));
        if (index >= 0)
        {
            package.Labels[index] = label;
        }
        else
        {
            package.Labels.Add(label);
        }

        // Mark as modified to ensure EF Core detects the change
        context.Entry(package).Property(p => p.Labels).IsModified = true;

        await context.SaveChangesAsync(cancellationToken);
        logger?.LogDebug("Added label {LabelKey} to package {PackageId}", label.Key, packageId);
    }

    /// <summary>
    /// Changes the value of an existing label and stamps Updated with the current UTC time. Throws
    /// InvalidOperationException if the package is missing, has no labels or lacks the key. A null
    /// newValueType keeps the current ValueType.
    /// </summary>
    public async Task UpdatePackageLabel(string packageId, string labelKey, string newValue, string? newValueType = null, CancellationToken cancellationToken = default)
    {
        ValidateId(packageId, nameof(packageId));
        ValidateLabelKey(labelKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(newValue, nameof(newValue));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var package = await context.Package
            .FirstOrDefaultAsync(p => p.Id == packageId, cancellationToken)
            ?? throw new InvalidOperationException($"Package with ID {packageId} not found");

        if (package.Labels == null || package.Labels.Count == 0)
        {
            throw new InvalidOperationException($"Package with ID {packageId} has no labels");
        }

        // The first label whose key matches case-insensitively is the one changed.
        var index = package.Labels.FindIndex(l => l.Key.Equals(labelKey, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            throw new InvalidOperationException($"Label with key {labelKey} not found in package {packageId}");
        }

        // Update the label values
        var existingLabel = package.Labels[index];
        existingLabel.Value = newValue;
        existingLabel.Updated = DateTime.UtcNow;
        if (newValueType != null)
        {
            existingLabel.ValueType = newValueType;
        }

        // Replace the label in the list
        package.Labels[index] = existingLabel;

        // Mark as modified to ensure EF Core detects the change
        context.Entry(package).Property(p => p.Labels).IsModified = true;

        await context.SaveChangesAsync(cancellationToken);
        logger?.LogDebug("Updated label {LabelKey} on package {PackageId}", labelKey, packageId);
    }

    /// <summary>
    /// Removes every label whose key matches case-insensitively, then checks the key for an
    /// orphaned global key after the save, so the check sees the row without it.
    /// </summary>
    public async Task DeletePackageLabel(string packageId, string labelKey, CancellationToken cancellationToken = default)
    {
        ValidateId(packageId, nameof(packageId));
        ValidateLabelKey(labelKey);

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var package = await context.Package
            .FirstOrDefaultAsync(p => p.Id == packageId, cancellationToken)
            ?? throw new InvalidOperationException($"Package with ID {packageId} not found");

        if (package.Labels == null || package.Labels.Count == 0)
        {
            throw new InvalidOperationException($"Package with ID {packageId} has no labels");
        }

        var originalLabels = package.Labels;
        var updatedLabels = originalLabels.Where(l => !l.Key.Equals(labelKey, StringComparison.OrdinalIgnoreCase)).ToList();
        // Equal counts mean nothing matched. Example: labels "Env", "env" and "team" with key
        // "ENV" → both env labels go, leaving one; if no key had matched, all three would remain
        // and this throws.
        if (updatedLabels.Count == originalLabels.Count)
        {
            throw new InvalidOperationException($"Label with key {labelKey} not found in package {packageId}");
        }
        package.Labels = updatedLabels;

        // Mark as modified to ensure EF Core detects the change
        context.Entry(package).Property(p => p.Labels).IsModified = true;

        await context.SaveChangesAsync(cancellationToken);
        logger?.LogDebug("Deleted label {LabelKey} from package {PackageId}", labelKey, packageId);

        // Check if this is an orphaned global key and delete if needed
        if (globalLabelKeysRepo != null)
        {
            // This runs after the save, so an exception here reaches the caller even though the
            // label removal is already stored.
            await globalLabelKeysRepo.CheckAndDeleteOrphanedGlobalKey(labelKey, cancellationToken);
        }
    }

    /// <summary>
    /// Returns an empty list both for a missing package and for one without labels; callers cannot
    /// tell the two apart.
    /// </summary>
    public async Task<List<PackageLabel>> GetPackageLabels(string packageId, CancellationToken cancellationToken = default)
    {
        ValidateId(packageId, nameof(packageId));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var package = await context.Package
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == packageId, cancellationToken);

        return package?.Labels ?? new List<PackageLabel>();
    }

    /// <summary>
    /// Returns labels for each requested (ecosystem, name, version) key that has a labelled
    /// package; keys without a match are absent from the dictionary rather than mapped to an empty
    /// list.
    /// </summary>
    public async Task<IReadOnlyDictionary<PackageKey, List<PackageLabel>>> GetLabelsByEcosystemNameVersion(
        IEnumerable<PackageKey> keys,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(keys, nameof(keys));
        // Distinct and the later HashSet both rely on PackageKey equality. An empty input returns
        // an empty dictionary without opening a context.
        var keyList = keys.Distinct().ToList();
        if (keyList.Count == 0)
        {
            return new Dictionary<PackageKey, List<PackageLabel>>();
        }

        // Each column is filtered on its own, so SQL matches the cross product: keys (npm, a, 1)
        // and (pypi, b, 2) also let a row (npm, b, 2) through, and the wanted set below drops it.
        var names = keyList.Select(k => k.Name).Distinct().ToList();
        var versions = keyList.Select(k => k.Version).Distinct().ToList();
        var ecosystems = keyList.Select(k => k.Ecosystem).Distinct().ToList();

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // Server-side filter on name, version and ecosystem, then a small projection
        // (just the three keys + Labels) rather than materializing packages.
        var rows = await context.Package
            .AsNoTracking()
            .Where(p =>
                names.Contains(p.Name) &&
                versions.Contains(p.Version) &&
                ecosystems.Contains(p.Ecosystem) &&
                p.Labels != null && p.Labels.Count > 0)
            .Select(p => new { p.Ecosystem, p.Name, p.Version, p.Labels })
            .ToListAsync(cancellationToken);

        var wanted = keyList.ToHashSet();
        var result = new Dictionary<PackageKey, List<PackageLabel>>();

        foreach (var row in rows)
        {
            if (row.Labels == null)
            {
                continue;
            }
            // Arguments go in ecosystem, name, version order; the set lookup only hits if the
            // requested keys were built the same way.
            var packageKey = new PackageKey(row.Ecosystem, row.Name, row.Version);
            if (!wanted.Contains(packageKey))
            {
                continue;
            }

            // Several rows with different Ids can share a key, and their labels are merged while
            // exact duplicates are skipped. Comparison is case-sensitive on Key, Value and
            // ValueType, unlike the label methods. Example: [env=prod] and [env=prod, team=x] →
            // [env=prod, team=x].
            if (result.TryGetValue(packageKey, out var existing))
            {
                foreach (var label in row.Labels)
                {
                    if (!existing.Any(l => l.Key == label.Key && l.Value == label.Value && l.ValueType == label.ValueType))
                    {
                        existing.Add(label);
                    }
                }
            }
            else
            {
                // ToList copies, so labels merged from later rows never change the row's own list.
                result[packageKey] = row.Labels.ToList();
            }
        }

        return result;
    }

    /// <summary>
    /// Key match is exact but case-insensitive; a given value matches as a case-insensitive
    /// substring, so "prod" finds "Production", and a null value matches any value. Every labelled
    /// package is loaded and filtered in memory.
    /// </summary>
    public async Task<List<Package>> SearchPackagesByLabel(string key, string? value = null, CancellationToken cancellationToken = default)
    {
        ValidateLabelKey(key);

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // Load all packages with labels into memory for case-insensitive filtering
        var packages = await context.Package
            .AsNoTracking()
            .Where(p => p.Labels != null && p.Labels.Count > 0)
            .ToListAsync(cancellationToken);

        return packages.Where(p =>
            p.Labels!.Any(l =>
                l.Key.Equals(key, StringComparison.OrdinalIgnoreCase) &&
                (value == null || l.Value.Contains(value, StringComparison.OrdinalIgnoreCase))
            )
        ).ToList();
    }

    /// <summary>
    /// Records that a scan saw a package through one repository reference. A missing package
    /// throws. When the package has no references, the reference is not found or the scan is
    /// already listed, the method logs and returns without saving.
    /// </summary>
    public async Task AddScanToPackageRepository(string packageId, string connection, string repository, string reference,
        string scanId, CancellationToken cancellationToken = default)
    {
        ValidateId(packageId, nameof(packageId));
        ArgumentException.ThrowIfNullOrWhiteSpace(connection, nameof(connection));
        ArgumentException.ThrowIfNullOrWhiteSpace(repository, nameof(repository));
        ArgumentException.ThrowIfNullOrWhiteSpace(reference, nameof(reference));
        ValidateId(scanId, nameof(scanId));

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        var package = await context.Package
            .FirstOrDefaultAsync(p => p.Id == packageId, cancellationToken)
            ?? throw new InvalidOperationException($"Package with ID {packageId} not found");

        if (package.Repositories == null || package.Repositories.Count == 0)
        {
            logger?.LogWarning("Package {PackageId} has no repositories defined", packageId);
            return;
        }

        // Find the specific repository reference
        var repoRef = package.Repositories.FirstOrDefault(r =>
            r.Connection == connection && r.Repository == repository && r.Reference == reference);

        // Connection, repository and reference must each match exactly with case-sensitive ordinal
        // equality; a differently cased value counts as not found.
        if (repoRef == null)
        {
            logger?.LogWarning("Repository reference not found for package {PackageId}: {Connection}/{Repository}#{Reference}",
                packageId, connection, repository, reference);
            return;
        }

        // Check if scanId already exists
        if (repoRef.ScanIds.Contains(scanId))
        {
            logger?.LogDebug("Scan ID {ScanId} already exists in package {PackageId} repository reference", scanId, packageId);
            return;
        }

        // Add scanId to the repository reference
        repoRef.ScanIds.Add(scanId);

        // The scan lookup comes after the id is added in memory; if no scan row exists, the id is
        // still saved and Scanned stays unchanged.
        var scan = await context.Set<ScanCompositeProjectionSql>()
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == scanId, cancellationToken);

        if (scan != null)
        {
            // Scanned is overwritten with this scan's start time even when it is earlier than the
            // current value.
            repoRef.Scanned = scan.StartTime;
        }

        // The reference is changed in place, so EF is told that the jsonb column changed.
        context.Entry(package).Property(p => p.Repositories).IsModified = true;

        await context.SaveChangesAsync(cancellationToken);
        logger?.LogDebug("Added scan ID {ScanId} to repository reference for package {PackageId}", scanId, packageId);
    }

    /// <summary>
    /// Removes a deleted scan's id from every package, paging by Id. A package left with neither
    /// repository references nor labels is deleted; any other affected package is updated.
    /// </summary>
    public async Task CleanupPackagesForDeletedScan(string scanId, CancellationToken cancellationToken = default)
    {
        ValidateId(scanId, nameof(scanId));

        // The wait sits outside the try, so cancellation while waiting throws without releasing a
        // semaphore that was never acquired.
        await CleanupSemaphore.WaitAsync(cancellationToken);
        try
        {
            var hasMore = true;
            const int batchSize = 250;
            string? lastId = null;

            // Cancellation is checked between batches; leaving this way returns normally, and
            // earlier batches stay saved.
            while (hasMore && !cancellationToken.IsCancellationRequested)
            {
                // A new context per batch keeps change tracking limited to one batch of entities.
                await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

                // Tracked query, so edits to Repositories can be saved by SaveChangesAsync below.
                var query = context.Package
                    .Where(p => p.Repositories != null && p.Repositories.Count > 0)
                    .OrderBy(p => p.Id);

                if (lastId != null)
                {
                    // Where on an ordered query yields a plain IQueryable, so OrderBy is applied
                    // again to keep the variable's ordered type and the Id order; CompareTo > 0
                    // selects Ids after the last one seen.
                    query = query.Where(p => p.Id.CompareTo(lastId) > 0).OrderBy(p => p.Id);
                }

                // Load batch: Load batchSize + 1 to detect if more records exist
                var batch = await query.Take(batchSize + 1).ToListAsync(cancellationToken);

                // lastId comes from the last kept row, not the extra one. Example: 600 packages
                // with references → loads of 251, 251 and 100 rows; the first two keep 250 each
                // with hasMore true, the third keeps 100 and ends the loop. Rows deleted from a
                // batch do not shift the next page, because it starts after lastId.
                if (batch.Count > 0)
                {
                    lastId = batch.Take(batchSize).Last().Id;
                }

                hasMore = batch.Count == batchSize + 1;

                // Take only batchSize (ignore the extra record now)
                var packages = batch.Take(batchSize).ToList();

                // Filter packages containing the scanId
                var affectedPackages = packages.Where(p =>
                    p.Repositories!.Any(r => r.ScanIds.Contains(scanId))
                ).ToList();

                // Skipping is safe here because lastId and hasMore were already advanced for this
                // batch.
                if (affectedPackages.Count == 0)
                {
                    continue;
                }

                logger?.LogInformation("Found {Count} packages containing scan ID {ScanId}", affectedPackages.Count, scanId);

                var packagesToDelete = new List<Package>();
                var packagesToUpdate = new List<Package>();

                // Process each affected package
                foreach (var package in affectedPackages)
                {
                    // Remove scanId from repositories and check if repository has no more scans
                    if (RemoveScanFromPackageRepositories(package, scanId))
                    {
                        // A package with labels is kept even when it has no references left.
                        var hasRepositories = package.Repositories != null && package.Repositories.Count > 0;
                        var hasLabels = package.Labels != null && package.Labels.Count > 0;

                        // Categorize updates to execute only once
                        if (!hasRepositories && !hasLabels)
                        {
                            packagesToDelete.Add(package);
                        }
                        else
                        {
                            // The reference lists were changed in place, so the column is flagged
                            // for SaveChanges to write it.
                            context.Entry(package).Property(p => p.Repositories).IsModified = true;
                            packagesToUpdate.Add(package);
                        }
                    }
                }

                // Execute updates and deletions only once
                if (packagesToDelete.Count > 0 || packagesToUpdate.Count > 0)
                {
                    // ExecuteDeleteAsync issues a DELETE at once, outside change tracking and
                    // before the SaveChangesAsync below.
                    if (packagesToDelete.Count > 0)
                    {
                        var packageIdsToDelete = packagesToDelete.Select(p => p.Id).ToList();
                        await context.Package
                            .Where(p => packageIdsToDelete.Contains(p.Id))
                            .ExecuteDeleteAsync(cancellationToken);
                    }

                    if (packagesToUpdate.Count > 0)
                    {
                        await context.SaveChangesAsync(cancellationToken);
                    }

                    logger?.LogInformation(
                        "Cleaned up scan ID {ScanId}: Updated {UpdatedCount} packages, Deleted {DeletedCount} packages",
                        scanId, packagesToUpdate.Count, packagesToDelete.Count);
                }
            }
        }
        finally
        {
            // Released in finally so an exception or cancellation inside the loop does not block
            // later cleanups.
            CleanupSemaphore.Release();
        }
    }

    /// <summary>
    /// Returns true when any reference listed the scan. Each listing reference loses the id, and
    /// references left with no scan ids are dropped. Example: A{s1,s2}, B{s1}, C{s3}, removing s1 →
    /// A{s2}, C{s3}, true.
    /// </summary>
    private bool RemoveScanFromPackageRepositories(Package package, string scanId)
    {
        if (package.Repositories == null || package.Repositories.Count == 0)
        {
            return false;
        }

        var updatedRepositories = new List<RepositoryReference>();
        var hasChanges = false;

        foreach (var repo in package.Repositories)
        {
            // Remove changes the reference's own ScanIds collection, so the change is visible
            // through the package even before the list is replaced.
            if (repo.ScanIds.Remove(scanId))
            {
                hasChanges = true;

                if (repo.ScanIds.Count > 0)
                {
                    updatedRepositories.Add(repo);
                    logger?.LogDebug(
                        "Removed scan ID {ScanId} from repository {Conn}/{Repo}#{Ref} for package {PackageId}, {Remaining} scans remaining",
                        scanId, repo.Connection, repo.Repository, repo.Reference, package.Id, repo.ScanIds.Count);
                }
                else
                {
                    logger?.LogDebug(
                        "Removed repository {Conn}/{Repo}#{Ref} from package {PackageId} as it has no more scans",
                        repo.Connection, repo.Repository, repo.Reference, package.Id);
                }
            }
            else
            {
                updatedRepositories.Add(repo);
            }
        }

        // The list is replaced only on change, so untouched packages keep their original list
        // instance.
        if (hasChanges)
        {
            package.Repositories = updatedRepositories;
        }

        return hasChanges;
    }

    /// <summary>
    /// A duplicate Id makes SaveChangesAsync throw DbUpdateException, which CreatePackage catches
    /// and retries as an update.
    /// </summary>
    private async Task InsertPackage(Package package, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var toInsert = MapToEntity(package);
        context.Package.Add(toInsert);
        await context.SaveChangesAsync(cancellationToken);
        logger?.LogDebug("Created package {PackageId} ({Name} {Version})", package.Id, package.Name, package.Version);
    }

    /// <summary>
    /// Builds a fresh entity from the input. Labels, TenantId, CreatedAt and RowVersion are not
    /// copied, LastUpdated is set to the current UTC time, ReleaseDate gets Utc kind without
    /// shifting its value, and a null Uid becomes an empty string.
    /// </summary>
    private static Package MapToEntity(Package package)
    {
        return new Package
        {
            Id = package.Id,
            Name = package.Name,
            Version = package.Version,
            Ecosystem = package.Ecosystem,
            Repositories = package.Repositories,
            Vulnerabilities = package.Vulnerabilities,
            Dependencies = package.Dependencies,
            Hashes = package.Hashes,
            Licenses = package.Licenses,
            SupplierName = package.SupplierName,
            ReleaseDate = package.ReleaseDate.HasValue ? DateTime.SpecifyKind(package.ReleaseDate.Value, DateTimeKind.Utc) : null,
            Archive = package.Archive,
            Executable = package.Executable,
            Uid = package.Uid ?? "",
            OsName = package.OsName,
            OsVersion = package.OsVersion,
            LastUpdated = DateTime.UtcNow,
            Latest = package.Latest,
            PackageType = package.PackageType,
            UpToDate = package.UpToDate,
            Group = package.Group,
            Url = package.Url,
            UpdateFrequency = package.UpdateFrequency,
            Structured = package.Structured,
            Description = package.Description
        };
    }

    #region Helper Methods

    /// <summary>
    /// Throws ArgumentNullException for a null package and ArgumentException for a blank Id, Name,
    /// Version or Ecosystem. The last three take their parameter name from the argument expression.
    /// </summary>
    private static void ValidatePackage(Package package)
    {
        ArgumentNullException.ThrowIfNull(package, nameof(package));
        ValidateId(package.Id, nameof(package.Id));
        ArgumentException.ThrowIfNullOrWhiteSpace(package.Name);
        ArgumentException.ThrowIfNullOrWhiteSpace(package.Version);
        ArgumentException.ThrowIfNullOrWhiteSpace(package.Ecosystem);
    }

    /// <summary>
    /// A null id throws ArgumentNullException, while an empty or whitespace id throws
    /// ArgumentException; both report paramName.
    /// </summary>
    private static void ValidateId(string id, string paramName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id, paramName);
    }

    private static void ValidateLabelKey(string key)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key, nameof(key));
    }

    /// <summary>
    /// A label needs a non-null object with a non-blank Key, Value and ValueType.
    /// </summary>
    private static void ValidateLabel(PackageLabel label)
    {
        ArgumentNullException.ThrowIfNull(label, nameof(label));
        ValidateLabelKey(label.Key);
        ArgumentException.ThrowIfNullOrWhiteSpace(label.Value);
        ArgumentException.ThrowIfNullOrWhiteSpace(label.ValueType);
    }
    #endregion
}
