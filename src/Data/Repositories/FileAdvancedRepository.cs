/*
 * Reads file records and their scan results from the files database, opening a fresh context from
 * the factory for each call and disposing it when the call ends. The scan-id and storage-id
 * lookups check the id, then pass a filter expression to shared private helpers. Those helpers add
 * an optional name search, a stable sort and pagination, then project the rows into result models.
 * The caller then logs item counts. The scan-result lookups read stored JSON strings and
 * deserialize them into CoreScanResultRest objects. Every query runs without change tracking
 * because nothing is written back.
 */
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
using Mddso.Common.Providers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using System.Linq.Expressions;
using System.Reflection;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Data.Repositories;

public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    private readonly IDbContextFactory<FilesDbContext> _contextFactory;
    private readonly IStreamingFilesDbContextFactory _streamingContextFactory;
    private readonly ITenantProvider _tenantProvider;
    private readonly ILogger<FileAdvancedRepository> _logger;
    private const int DeleteChunkSize = 500;
    /// <summary>
    /// Command timeout in seconds, applied only to the contexts opened by the two scan-id lookups.
    /// </summary>
    private const int StreamCommandTimeoutSeconds = 600;

    public FileAdvancedRepository(
        IDbContextFactory<FilesDbContext> contextFactory,
        IStreamingFilesDbContextFactory streamingContextFactory,
        ITenantProvider tenantProvider,
        ILogger<FileAdvancedRepository> logger)
    {
        _contextFactory = contextFactory;
        _streamingContextFactory = streamingContextFactory;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    #region IFileAdvancedRepository

    /// <summary>
    /// Loads one file by Id and projects it to a reduced model, returning null when no row matches.
    /// The projection runs inside the query, so only the listed columns and the ScanResult
    /// navigation are read. IsArchive, Status, ProcessInfo and StorageId are left unset here,
    /// unlike in the paginated helpers.
    /// </summary>
    public async Task<FileWithScanResult?> GetFileWithScanResultById(string fileId, CancellationToken cancellationToken = default)
    {
        // Checking cancellation first means no connection is opened for a call that is already
        // cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Files.AsNoTracking()
            .Where(f => f.Id == fileId)
            .Select(f => new FileWithScanResult
            {
                Id = f.Id,
                Name = f.Name,
                ScanId = f.ScanId,
                MimeType = f.MimeType,
                Size = f.Size,
                ScanResult = f.ScanResult
            }).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<ArchiveFileWithScanResult?> GetArchiveFileWithScanResultById(string fileId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Files.AsNoTracking()
            .Where(f => f.Id == fileId)
            .Select(f => new ArchiveFileWithScanResult
            {
                Id = f.Id,
                Name = f.Name,
                ScanId = f.ScanId,
                MimeType = f.MimeType,
                Size = f.Size,
                ScanResult = f.ScanResult
            })
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<PaginatedResult<FileWithScanResult>> GetScanResultsByScanId(string scanId, QueryOptions queryOptions, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // The timeout is set on this context only, so other callers of the factory keep their own
        // setting.
        context.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);

        // A null queryOptions is passed on unchanged; the search and sort helpers treat it as no
        // search and the default order.
        var result = await GetScanResultsWithPredicate(context, file => file.ScanId == scanId, queryOptions, cancellationToken);

        var fileCount = result.Items.Count();
        // The message is passed as a delegate, so the archive count is only computed if the
        // logging helper invokes it.
        _logger.LogQueryDiagnostics(fileCount, queryOptions is not null, () => $"scan: {scanId}, {result.Items.Count(f => f.IsArchive ?? false)} archives", nameof(GetScanResultsByScanId));

        return result;
    }

    public async Task<PaginatedResult<ArchiveFileWithScanResult>> GetArchiveFilesWithScanResultByScanId(string scanId, QueryOptions queryOptions, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        context.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);

        var result = await GetArchiveFilesWithScanResultWithPredicate(context, file => file.ScanId == scanId, queryOptions, cancellationToken);

        var fileCount = result.Items.Count();
        // A result whose ExtractedFiles is null counts as zero in this total.
        _logger.LogQueryDiagnostics(fileCount, queryOptions is not null, () => $"scan: {scanId}, {result.Items.Sum(f => f.ExtractedFiles?.Count() ?? 0)} extracted archive files", nameof(GetArchiveFilesWithScanResultByScanId));

        return result;
    }

    public async Task<PaginatedResult<FileWithScanResult>> GetScanResultsByStorageId(string storageId, QueryOptions queryOptions, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(storageId);
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Unlike the scan-id lookups, this query keeps the context's existing command timeout.
        var result = await GetScanResultsWithPredicate(context, file => file.StorageId == storageId, queryOptions, cancellationToken);

        _logger.LogQueryDiagnostics(result.Items.Count(), queryOptions is not null, () => $"storage: {storageId}, {result.Items.Count(f => f.IsArchive ?? false)} archives", nameof(GetScanResultsByStorageId));

        return result;
    }

    public async Task<PaginatedResult<ArchiveFileWithScanResult>> GetArchiveFilesWithScanResultByStorageId(string storageId, QueryOptions queryOptions, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(storageId);
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var result = await GetArchiveFilesWithScanResultWithPredicate(context, file => file.StorageId == storageId, queryOptions, cancellationToken);

        _logger.LogQueryDiagnostics(result.Items.Count(), queryOptions is not null, () => $"storage: {storageId}, {result.Items.Sum(f => f.ExtractedFiles?.Count() ?? 0)} extracted archive files", nameof(GetArchiveFilesWithScanResultByStorageId));

        return result;
    }

    /// <summary>
    /// Builds the query in a fixed order: eager-load ScanResult, apply the caller's filter, search,
    /// sort, and then paginate. Sorting must come before PaginateObjects so that page boundaries
    /// follow the chosen order. Rows are mapped to FileWithScanResult after they are fetched, and a
    /// null IsArchive becomes false.
    /// </summary>
    private static async Task<PaginatedResult<FileWithScanResult>> GetScanResultsWithPredicate(FilesDbContext context, Expression<Func<File, bool>> filterPredicate, QueryOptions? queryOptions, CancellationToken cancellationToken)
    {
        var query = context.Files.AsNoTracking().Include(f => f.ScanResult).Where(filterPredicate);
        query = ApplySearch(queryOptions, query);

        query = ApplySort(queryOptions, query);

        var files = await query.PaginateObjects(queryOptions, cancellationToken);
        return new PaginatedResult<FileWithScanResult>(files.Items.Select(f => new FileWithScanResult
        {
            Id = f.Id,
            Name = f.Name,
            ScanId = f.ScanId,
            MimeType = f.MimeType,
            Size = f.Size,
            ScanResult = f.ScanResult,
            IsArchive = f.IsArchive ?? false,
            Status = f.Status,
            ProcessInfo = f.ProcessInfo,
            StorageId = f.StorageId,
        }), files.HasMoreItems);
    }

    /// <summary>
    /// Same pipeline as GetScanResultsWithPredicate, but it maps the rows to
    /// ArchiveFileWithScanResult. ExtractedFiles is not assigned in this mapping.
    /// </summary>
    private static async Task<PaginatedResult<ArchiveFileWithScanResult>> GetArchiveFilesWithScanResultWithPredicate(FilesDbContext context, Expression<Func<File, bool>> filterPredicate, QueryOptions? queryOptions, CancellationToken cancellationToken)
    {
        var query = context.Files.AsNoTracking().Include(f => f.ScanResult).Where(filterPredicate);
        query = ApplySearch(queryOptions, query);

        query = ApplySort(queryOptions, query);

        var files = await query.PaginateObjects(queryOptions, cancellationToken);
        return new PaginatedResult<ArchiveFileWithScanResult>(files.Items.Select(f => new ArchiveFileWithScanResult
        {
            Id = f.Id,
            Name = f.Name,
            ScanId = f.ScanId,
            MimeType = f.MimeType,
            Size = f.Size,
            ScanResult = f.ScanResult,
            IsArchive = f.IsArchive ?? false,
            Status = f.Status,
            ProcessInfo = f.ProcessInfo,
            StorageId = f.StorageId,
        }), files.HasMoreItems);
    }

    /// <summary>
    /// Matches names case-insensitively by lowercasing both sides of a substring test. For example,
    /// a Search of "Report" matches "q1_report.pdf". When options or Search is null, the query is
    /// returned unfiltered.
    /// </summary>
    private static IQueryable<File> ApplySearch(QueryOptions queryOptions, IQueryable<File> fileQuery) =>
        queryOptions?.Search is not null ? fileQuery.Where(f => f.Name.ToLower().Contains(queryOptions.Search.ToLower())) : fileQuery;

    /// <summary>
    /// Resolves SortBy by reflection to a public instance property of File, ignoring case, so
    /// "name" resolves to Name. When SortBy is missing or names no such property, rows are ordered
    /// by ScanResult.ResultI descending and then by Id ascending. Each branch adds Id as a
    /// tie-breaker, so rows with equal sort keys keep the same order from page to page.
    /// </summary>
    private static IQueryable<File> ApplySort(QueryOptions queryOptions, IQueryable<File> fileQuery)
    {
        if (queryOptions?.SortBy is not null)
        {
            PropertyInfo? prop = typeof(File).GetProperty(queryOptions.SortBy, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (prop is not null)
            {
                var parameter = Expression.Parameter(typeof(File), "file");
                var property = Expression.Property(parameter, prop);
                // Converting the property to object boxes value types, so one lambda type can
                // cover properties of any type.
                var sortExpression = Expression.Lambda<Func<File, object?>>(Expression.Convert(property, typeof(object)), parameter);
                // Any SortOrder other than ASC sorts descending, and the Id tie-breaker follows
                // the same direction.
                fileQuery = queryOptions.SortOrder == SortOrder.ASC ? fileQuery.OrderBy(sortExpression).ThenBy(file => file.Id) : fileQuery.OrderByDescending(sortExpression).ThenByDescending(file => file.Id);
            }
            else
            {
                fileQuery = fileQuery.OrderByDescending(file => file.ScanResult.ResultI).ThenBy(file => file.Id);
            }
        }
        else
        {
            fileQuery = fileQuery.OrderByDescending(file => file.ScanResult.ResultI).ThenBy(file => file.Id);
        }

        return fileQuery;
    }
    #endregion IFileAdvancedRepository

    #region IFileAdvancedRepository scan results

    /// <summary>
    /// Returns null when no scan result row has the given Id; otherwise it deserializes the stored
    /// CoreScanResult JSON string.
    /// </summary>
    public async Task<CoreScanResultRest?> GetFileScanResult(string scanResultId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var scanResult = await context.ScanResults.AsNoTracking().FirstOrDefaultAsync(scanResult => scanResult.Id == scanResultId, cancellationToken);

        if (scanResult is null)
            return null;

        // If the stored JSON is the literal null, the deserializer also returns null here.
        return System.Text.Json.JsonSerializer.Deserialize<CoreScanResultRest>(scanResult.CoreScanResult);
    }

    /// <summary>
    /// Returns one page of archive-entry results for a scan result, ordered by ResultI descending.
    /// Each stored JSON string is deserialized after paging.
    /// </summary>
    public async Task<PaginatedResult<CoreScanResultRest>> GetFilesInArchiveResults(string scanResultId, QueryOptions queryOptions, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.ArchiveScanResults.AsNoTracking()
            .Where(file => file.ScanResultId == scanResultId)
            .OrderByDescending(f => f.ResultI);

        // The total is counted over the unpaged query so that hasMore can be worked out separately
        // from the page itself.
        var totalCount = await query.CountAsync(cancellationToken);
        var items = (await query.Select(file => file.CoreScanResult).PaginateObjects(queryOptions, cancellationToken)).Items
            .Select(coreResultString => System.Text.Json.JsonSerializer.Deserialize<CoreScanResultRest>(coreResultString) ?? throw new InvalidOperationException("Could not deserialize core scan result!")).ToList() ?? [];

        // Example: Skip 20 plus PageSize 10 gives 30, and 30 is less than a total of 35, so
        // hasMore is true. When queryOptions is null the sum is null, and a lifted comparison with
        // null is false, so hasMore is false.
        var hasMore = queryOptions?.Skip + queryOptions?.PageSize < totalCount;
        return new PaginatedResult<CoreScanResultRest>(items, hasMore);
    }

    #endregion IFileAdvancedRepository scan results
}
