using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Projections;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Specialized repository interface for Scan operations that require complex joins and projections
/// </summary>
public interface IScanAdvancedRepository
{
    #region IQueryable-based methods. Lambdas are expressed in ScanCompositeProjectionSql space.

    /// <summary>
    /// These field names are used to build filter lambdas against ScanCompositeProjectionSql at
    /// runtime. Pass them to CreateCustomFilter instead of hard-coding property names.
    /// </summary>
    string ScanTypeFieldName { get; } // Externally managed, needed for dynamic lambdas.
    string StorageIdFieldName { get; } // Externally managed, needed for dynamic lambdas.
    string RepositoryIdFieldName { get; } // Externally managed, needed for dynamic lambdas.
    string WorkflowIdFieldName { get; } // Externally managed, needed for dynamic lambdas.

    /// <summary>
    /// Create a dynamic lambda expression for custom filters
    /// </summary>
    /// <param name="fieldName">Field name</param>
    /// <param name="fieldValue">Field value</param>
    /// <returns></returns>
    Expression<Func<ScanCompositeProjectionSql, bool>> CreateCustomFilter(string fieldName, string fieldValue);

    /// <summary>
    /// Adds a custom filter to the list of filters
    /// </summary>
    /// <param name="filters">The list of filters</param>
    /// <param name="filterToAdd">The filter to add</param>
    /// <returns></returns>
    List<Expression<Func<ScanCompositeProjectionSql, bool>>> AddCustomFilter(
        IEnumerable<Expression<Func<ScanCompositeProjectionSql, bool>>> filters,
        Expression<Func<ScanCompositeProjectionSql, bool>> filterToAdd);

    /// <summary>
    /// Get all scans matching the provided filters
    /// </summary>
    /// <param name="filters">The list of filters</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<List<ScanCompositeBase.ScanComposite>> GetScansByCustomFilters(
        IEnumerable<Expression<Func<ScanCompositeProjectionSql, bool>>> filters,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Single-filter overload. Prefer it over the list form when only one condition is needed.
    /// </summary>
    Task<List<ScanCompositeBase.ScanComposite>> GetScansByCustomFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts the number of scans matching the provided filters
    /// </summary>
    /// <param name="filter">The filter</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<int> CountByCustomFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get scans matching the provided filters including progress and summary statistics
    /// </summary>
    /// <param name="filter">The filter</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> GetScansByCustomFiltersWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a page of scans matching the filter, with total count.
    /// Single query: grouped summary via projection then paginated.
    /// </summary>
    /// <param name="filter">The filter for scans</param>
    /// <param name="skip">Number of scans to skip</param>
    /// <param name="take">Number of scans to take</param>
    /// <param name="sortAscending">Sort direction (true = ascending)</param>
    /// <param name="sortBy">Field to sort by</param>
    /// <param name="search">Optional search text</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Page with items and total count</returns>
    Task<ScanPage> GetScansPageByCustomFiltersWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter,
        int skip,
        int take,
        bool sortAscending = false,
        string? sortBy = null,
        string? search = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the latest scan for a repository in a storage matching the provided filters including progress and summary statistics
    /// </summary>
    /// <param name="filter">The filter</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> GetLatestScanForRepositoryWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter,
        CancellationToken cancellationToken);

    /// <summary>
    /// Get the IDs of the latest scan for each (repository, reference) inside a given filter,
    /// executed as a SQL aggregate so only the (small) result set crosses the network.
    /// </summary>
    Task<List<string>> GetLatestScanIdsPerRepoBranch(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// For each repository in the given storage, fetch its single most recent COMPLETED scan
    /// with statistics, in two single-round-trip queries (per-repo aggregate inside SQL, then
    /// a projected lookup of the winning rows). The time window (<paramref name="windowStart"/>)
    /// is applied server-side so the recency window is exact without extra rows
    /// crossing the network. Scans whose <see cref="ScanType"/> is in <paramref name="excludedScanTypes"/>
    /// are ignored; the caller derives the exclusion set from the storage type.
    /// </summary>
    /// <param name="storageId">Storage identifier to restrict the result to.</param>
    /// <param name="windowStart">
    /// Lower bound on scan CreatedAt. When supplied, only scans created on/after this instant
    /// are eligible. Pass <c>null</c> to consider all scans for the storage.
    /// </param>
    /// <param name="excludedScanTypes">Scan types to ignore. Pass empty to disable filtering.</param>
    /// <param name="count">Maximum number of repositories to return, ordered by LoadedAt descending.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>List with the latest scan with statistics per repository, capped at <paramref name="count"/>.</returns>
    Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> GetLatestCompletedScanPerRepoWithStatistics(
        string storageId,
        DateTime? windowStart,
        IReadOnlyCollection<ScanType> excludedScanTypes,
        int count,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Find the most recent COMPLETED scan for a specific (connection, repository, reference) triple with statistics
    /// </summary>
    Task<ScanCompositeBase.ScanComposite?> GetLatestCompletedScanForReference(
        string connection,
        string repository,
        string reference,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Find real-time scans for a storage
    /// </summary>
    /// <param name="storageId">The configuration ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<List<ScanCompositeBase.ScanComposite>> GetRealTimeScansForStorage(string storageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Find scans for a storage
    /// </summary>
    /// <param name="storageId">The configuration ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<List<ScanCompositeBase.ScanComposite>> GetScansForStorage(string storageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Find real-time scans for a workflow
    /// </summary>
    /// <param name="workflowId">The workflow ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<List<ScanCompositeBase.ScanComposite>> GetRealTimeScansForWorkflow(string workflowId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Find real-time scan for a repository
    /// </summary>
    /// <param name="repositoryId">The repository ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<ScanCompositeBase.ScanComposite?> GetRealTimeScanForRepository(string repositoryId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the scan's additional properties. The returned int is the number of rows affected,
    /// so 0 means the scan id was not found.
    /// </summary>
    Task<int> UpdateScanAdditionalProperties(string scanId, AdditionalProperties additionalProperties, CancellationToken cancellationToken = default);
    /// <summary>
    /// Ids with no matching scan are absent from the result rather than reported as errors.
    /// </summary>
    Task<List<ScanCompositeBase.ScanComposite>> GetScansByIds(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a page of direct file scans (ReadObject), sorted by latest createdAt.
    /// </summary>
    Task<ScanPage> GetDirectFileScansPage(
        string storageId,
        int skip,
        int take,
        string? search = null,
        CancellationToken cancellationToken = default);
    #endregion
}
