/*
 * Declares storage calls for packages: create, lookups by id or uid, listing all or by predicate,
 * update, delete, and cleanup and counts per scan. It also adds, updates, deletes and lists a
 * package's labels, which are keyed by label key. It searches packages by label and records a scan
 * against a connection, repository and reference. It can also fetch labels for many package keys
 * in one call.
 */
using System.Linq.Expressions;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Data.Repositories;

public interface IPackageRepository
{
    Task CreatePackage(Package package, CancellationToken cancellationToken = default);
    Task<Package?> GetPackageById(string id, CancellationToken cancellationToken = default);
    Task<Package?> GetPackageByUid(string uid, CancellationToken cancellationToken = default);
    Task<List<Package>> GetAllPackages(CancellationToken cancellationToken = default);
    /// <summary>
    /// The predicate is an expression tree, not a delegate, so a query provider can translate it
    /// rather than run it in memory.
    /// </summary>
    Task<List<Package>> GetFilteredPackages(Expression<Func<Package, bool>> predicate,
        CancellationToken cancellationToken = default);
    Task<bool> UpdatePackage(Package package, CancellationToken cancellationToken = default);
    Task DeletePackageById(string id, CancellationToken cancellationToken = default);
    Task CleanupPackagesForDeletedScan(string scanId, CancellationToken cancellationToken = default);
    Task<int> CountPackagesForScan(string scanId, CancellationToken cancellationToken = default);
    Task<int> CountVulnerablePackagesForScan(string scanId, CancellationToken cancellationToken = default);
    Task AddPackageLabel(string packageId, PackageLabel label, CancellationToken cancellationToken = default);
    /// <summary>
    /// A label is found by package id plus label key; the new value type is optional and defaults
    /// to null.
    /// </summary>
    Task UpdatePackageLabel(
        string packageId,
        string labelKey,
        string newValue,
        string? newValueType = null,
        CancellationToken cancellationToken = default);
    Task DeletePackageLabel(string packageId, string labelKey, CancellationToken cancellationToken = default);
    Task<List<PackageLabel>> GetPackageLabels(string packageId, CancellationToken cancellationToken = default);
    Task<List<Package>> SearchPackagesByLabel(
        string key,
        string? value = null,
        CancellationToken cancellationToken = default);

    Task AddScanToPackageRepository(string packageId, string connection, string repository, string reference, string scanId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The result is a read-only dictionary keyed by PackageKey, so one call serves many packages
    /// and each package's labels are looked up by its key.
    /// </summary>
    Task<IReadOnlyDictionary<PackageKey, List<PackageLabel>>> GetLabelsByEcosystemNameVersion(
        IEnumerable<PackageKey> keys,
        CancellationToken cancellationToken = default);
}
