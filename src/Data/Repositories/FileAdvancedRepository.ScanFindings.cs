/*
 * Reads one scan's findings from the files, scan_results and archive_scan_results tables: a page
 * of files with flags and finding lists, a scan-wide summary, the distinct blocked license ids,
 * and a count of archive results. It can also delete archive results by id. The reads mostly use
 * raw PostgreSQL that digs into each result's CoreScanResult JSON. Every method opens its own
 * context from _contextFactory and disposes it in a finally block. The raw-SQL methods set
 * StreamCommandTimeoutSeconds, bind named parameters through Param, and pass their text through
 * EscapeBracesForFormat.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
using Mddso.Common.Providers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories;

public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    /// <summary>
    /// Returns one page of a scan's files, each row carrying flags and deduplicated finding lists
    /// taken from its own result document and, when includeChildren is true, from its archive child
    /// results.
    /// </summary>
    public async Task<PaginatedResult<FileAggregateProjection>> GetFilesWithScanFindingsByScanId(
        string scanId, QueryOptions? queryOptions, bool includeChildren = true,
        CancellationToken cancellationToken = default)
    {
        // A blank scanId throws before any context is created, and a token that is already
        // cancelled stops the call before any SQL is built.
        ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
        cancellationToken.ThrowIfCancellationRequested();

        // Anything but IsPaged == true, including a null queryOptions, reads every row: skip 0,
        // take and fetch int.MaxValue.
        var paged = queryOptions?.IsPaged == true;
        var take = paged ? queryOptions!.Take : int.MaxValue;
        // OFFSET counts rows in the query's order, sr."ResultI" DESC then f."Id". The f."Id"
        // tie-break keeps page boundaries stable. Under DESC, PostgreSQL puts files with no joined
        // scan_results row first.
        var skip = paged ? queryOptions!.Skip : 0;
        var fetch = paged ? queryOptions!.FetchSize : int.MaxValue;
        var search = queryOptions?.Search;

        var hasSearch = !string.IsNullOrWhiteSpace(search);
        // The filter is a case-insensitive substring match on the file name. The search text goes
        // in as the @search parameter, never into the SQL text, and is appended only when it is
        // non-blank.
        var searchClause = hasSearch
            ? "AND LOWER(f.\"Name\") LIKE '%' || LOWER(@search) || '%'"
            : string.Empty;

        // This fragment refers to the outer f."ScanResultId", so it only works when spliced into
        // the LATERAL source list. It adds each archive child document as one more source beside
        // the root document.
        const string childUnionSql = """
            UNION ALL
            SELECT a."CoreScanResult"::jsonb AS doc
            FROM archive_scan_results a
            WHERE a."ScanResultId" = f."ScanResultId"
                AND a."CoreScanResult" IS NOT NULL
            """;

        // The boolean flags come only from the root document. A missing path makes LIKE return
        // NULL, which COALESCE turns into false. IsVulnerable sums the five final_verdict counts,
        // so high = 2 with the rest absent gives 2 > 0, which is true. In the elements subquery,
        // documents without sbom_info are dropped. DISTINCT ON (kind, id) keeps one element per
        // kind and id across the root and child documents. Each list is then aggregated in id
        // order, and a kind with no elements yields NULL, not an empty array.
        var sql = $$"""
            SELECT
                f."Id" AS "Id",
                f."ScanResultId" AS "ScanResultId",
                f."Name" AS "Name",
                f."Path" AS "Path",
                f."PathForDisplay" AS "PathForDisplay",
                f."Size" AS "Size",
                f."Hash" AS "Hash",
                f."ProcessingState"::int AS "ProcessingState",
                f."StreamingStartedTime" AS "StartTime",
                COALESCE(child."IsArchive", false) AS "IsArchive",
                (sr."CoreScanResult" IS NOT NULL) AS "HasCoreResult",
                COALESCE((sr."CoreScanResult"::jsonb #>> '{process_info,blocked_reason}') LIKE '%Infected%', false) AS "IsMalware",
                COALESCE((sr."CoreScanResult"::jsonb #>> '{process_info,blocked_reason}') LIKE '%Sensitive Data Found%', false) AS "HasSecrets",
                COALESCE((sr."CoreScanResult"::jsonb #>> '{process_info,result}') LIKE '%Blocked%', false) AS "IsBlocked",
                COALESCE((
                    SELECT
                        COALESCE((vc ->> 'critical')::int, 0) + COALESCE((vc ->> 'high')::int, 0)
                        + COALESCE((vc ->> 'medium')::int, 0) + COALESCE((vc ->> 'low')::int, 0)
                        + COALESCE((vc ->> 'unknown')::int, 0) > 0
                    FROM jsonb_path_query_first(
                        COALESCE(sr."CoreScanResult"::jsonb, '{}'::jsonb),
                        '$.sbom_info.final_verdict.vulnerability_counts') AS vc
                ), false) AS "IsVulnerable",
                elements."VulnerabilitiesJson" AS "VulnerabilitiesJson",
                elements."DependencyVulnerabilitiesJson" AS "DependencyVulnerabilitiesJson",
                elements."AllowedLicensesJson" AS "AllowedLicensesJson",
                elements."BlockedLicensesJson" AS "BlockedLicensesJson",
                (sr."CoreScanResult"::jsonb #> '{sbom_info,overview_report,steps}')::text AS "StepsJson"
            FROM files f
            LEFT JOIN scan_results sr ON sr."Id" = f."ScanResultId"
            LEFT JOIN LATERAL (
                SELECT EXISTS (
                    SELECT 1 FROM archive_scan_results a WHERE a."ScanResultId" = f."ScanResultId"
                ) AS "IsArchive"
            ) child ON TRUE
            LEFT JOIN LATERAL (
                SELECT
                    (jsonb_agg(deduped.element ORDER BY deduped.element ->> 'id')
                        FILTER (WHERE deduped.kind = 'vuln'))::text AS "VulnerabilitiesJson",
                    (jsonb_agg(deduped.element ORDER BY deduped.element ->> 'id')
                        FILTER (WHERE deduped.kind = 'depvuln'))::text AS "DependencyVulnerabilitiesJson",
                    (jsonb_agg(deduped.element ORDER BY deduped.element ->> 'id')
                        FILTER (WHERE deduped.kind = 'allowed'))::text AS "AllowedLicensesJson",
                    (jsonb_agg(deduped.element ORDER BY deduped.element ->> 'id')
                        FILTER (WHERE deduped.kind = 'blocked'))::text AS "BlockedLicensesJson"
                FROM (
                    SELECT DISTINCT ON (kinds.kind, kinds.element ->> 'id') kinds.kind, kinds.element
                    FROM (
                        SELECT sr."CoreScanResult"::jsonb AS doc
                        WHERE sr."CoreScanResult" IS NOT NULL
                        {{(includeChildren ? childUnionSql : string.Empty)}}
                    ) src
                    CROSS JOIN LATERAL (
                        SELECT 'vuln' AS kind, ev AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.packages[*].vulnerabilities[*] ? (@.id != null)') AS ev
                        UNION ALL
                        SELECT 'vuln' AS kind, esv AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.steps[*].packages[*].vulnerabilities[*] ? (@.id != null)') AS esv
                        UNION ALL
                        SELECT 'depvuln' AS kind, edv AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.packages[*].dependencies[*].vulnerabilities[*] ? (@.id != null)') AS edv
                        UNION ALL
                        SELECT 'depvuln' AS kind, esdv AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.steps[*].packages[*].dependencies[*].vulnerabilities[*] ? (@.id != null)') AS esdv
                        UNION ALL
                        SELECT 'allowed' AS kind, eal AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.packages[*].licenses.allowed[*] ? (@.id != null)') AS eal
                        UNION ALL
                        SELECT 'allowed' AS kind, esal AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.steps[*].packages[*].licenses.allowed[*] ? (@.id != null)') AS esal
                        UNION ALL
                        SELECT 'blocked' AS kind, ebl AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.packages[*].licenses.blocked[*] ? (@.id != null)') AS ebl
                        UNION ALL
                        SELECT 'blocked' AS kind, esbl AS element
                        FROM jsonb_path_query(src.doc,
                            '$.sbom_info.overview_report.steps[*].packages[*].licenses.blocked[*] ? (@.id != null)') AS esbl
                    ) kinds
                    WHERE src.doc ? 'sbom_info'
                ) deduped
            ) elements ON TRUE
            WHERE f."ScanId" = @scanId
                {{searchClause}}
            ORDER BY sr."ResultI" DESC, f."Id"
            OFFSET @skip
            LIMIT @take
            """;

        // LIMIT is bound to fetch while hasMore compares against take. With Take 20 and FetchSize
        // 21, a 21st row signals another page.
        var parameters = hasSearch
            ? new[] { Param("scanId", scanId), Param("skip", skip), Param("take", fetch), Param("search", search) }
            : new[] { Param("scanId", scanId), Param("skip", skip), Param("take", fetch) };

        // Each call uses its own short-lived context, released in the finally block even when the
        // query throws or is cancelled.
        var findingsContext = _contextFactory.CreateDbContext();
        try
        {
            findingsContext.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);
            // The interpolation holes are already filled at this point, so doubling braces only
            // affects literal JSON path text such as '{process_info,result}'.
            var projected = await findingsContext.Database
                .SqlQueryRaw<FileAggregateProjection>(EscapeBracesForFormat(sql), parameters)
                .ToListAsync(cancellationToken);

            // When the query returns more than take rows, only the last one is dropped. With take
            // 20 and 21 rows, 20 are returned and hasMore is true. An unpaged call never reports
            // more.
            var hasMore = paged && projected.Count > take;
            if (hasMore)
            {
                projected.RemoveAt(projected.Count - 1);
            }

            // The scan description is passed as a lambda, so the string is only built if the
            // logger asks for it.
            _logger.LogQueryDiagnostics(projected.Count, paged, () => $"scan: {scanId}", "GetFilesWithScanFindingsByScanId");
            return new PaginatedResult<FileAggregateProjection>(projected, hasMore);
        }
        finally
        {
            if (findingsContext != null)
            {
                await findingsContext.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// One static instance is returned to every caller whose summary query yields no row. It is
    /// shared rather than copied, and every count in it is zero with both license lists null.
    /// </summary>
    private static readonly ScanSummary EmptyScanSummary = new()
    {
        TotalFiles = 0, MalwareFiles = 0, SecretFiles = 0, BlockedFiles = 0,
        Critical = 0, High = 0, Medium = 0, Low = 0, Unknown = 0,
        TotalPackages = 0, VulnerablePackages = 0,
        AllowedLicensesJson = null, BlockedLicensesJson = null
    };

    /// <summary>
    /// Builds scan-wide totals in a single aggregate query over the result documents of the scan's
    /// files.
    /// </summary>
    public async Task<ScanSummary> GetScanSummaryByScanId(string scanId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
        cancellationToken.ThrowIfCancellationRequested();

        // file_results prefers an archive document over the root one. A file with three archive
        // results contributes three rows and its root document none, so the Malware, Secret and
        // Blocked counts count documents, not distinct files. TotalFiles instead counts every file
        // row of the scan, with or without a result. MATERIALIZED makes file_results and
        // sbom_results compute once for their several readers. The severity sums read
        // overview_report.vulnerability_counts, with absent keys counted as 0. TotalPackages and
        // VulnerablePackages see only top-level packages, while the license lists also include
        // step packages, deduplicated by id and ordered by id.
        const string summarySql = """
            WITH file_results AS MATERIALIZED (
                SELECT
                    COALESCE(a."CoreScanResult", sr."CoreScanResult")::jsonb AS core
                FROM files f
                LEFT JOIN scan_results sr ON sr."Id" = f."ScanResultId"
                LEFT JOIN archive_scan_results a ON a."ScanResultId" = f."ScanResultId"
                WHERE f."ScanId" = @scanId
                    AND COALESCE(a."CoreScanResult", sr."CoreScanResult") IS NOT NULL
            ),
            file_count AS (
                SELECT COUNT(*) AS total_files FROM files f WHERE f."ScanId" = @scanId
            ),
            sbom_results AS MATERIALIZED (
                SELECT core FROM file_results WHERE core ? 'sbom_info'
            ),
            pkg AS (
                SELECT
                    p AS package
                FROM sbom_results
                CROSS JOIN LATERAL jsonb_path_query(sbom_results.core, '$.sbom_info.overview_report.packages[*]') AS p
            )
            SELECT
                (SELECT total_files FROM file_count)::int AS "TotalFiles",
                COALESCE(SUM(CASE WHEN (l.core #>> '{process_info,blocked_reason}') LIKE '%Infected%' THEN 1 ELSE 0 END), 0)::int AS "MalwareFiles",
                COALESCE(SUM(CASE WHEN (l.core #>> '{process_info,blocked_reason}') LIKE '%Sensitive Data Found%' THEN 1 ELSE 0 END), 0)::int AS "SecretFiles",
                COALESCE(SUM(CASE WHEN (l.core #>> '{process_info,result}') LIKE '%Blocked%' THEN 1 ELSE 0 END), 0)::int AS "BlockedFiles",
                COALESCE(SUM(COALESCE((l.core #>> '{sbom_info,overview_report,vulnerability_counts,critical}')::int, 0)), 0)::int AS "Critical",
                COALESCE(SUM(COALESCE((l.core #>> '{sbom_info,overview_report,vulnerability_counts,high}')::int, 0)), 0)::int AS "High",
                COALESCE(SUM(COALESCE((l.core #>> '{sbom_info,overview_report,vulnerability_counts,medium}')::int, 0)), 0)::int AS "Medium",
                COALESCE(SUM(COALESCE((l.core #>> '{sbom_info,overview_report,vulnerability_counts,low}')::int, 0)), 0)::int AS "Low",
                COALESCE(SUM(COALESCE((l.core #>> '{sbom_info,overview_report,vulnerability_counts,unknown}')::int, 0)), 0)::int AS "Unknown",
                (SELECT COUNT(*) FROM pkg)::int AS "TotalPackages",
                (SELECT COUNT(*) FROM pkg WHERE jsonb_array_length(COALESCE(pkg.package -> 'vulnerabilities', '[]'::jsonb)) > 0)::int AS "VulnerablePackages",
                (
                    SELECT jsonb_agg(al.lic)::text
                    FROM (
                        SELECT DISTINCT ON (lic ->> 'id') lic
                        FROM sbom_results
                        CROSS JOIN LATERAL (
                            SELECT pl AS lic
                            FROM jsonb_path_query(sbom_results.core, '$.sbom_info.overview_report.packages[*].licenses.allowed[*] ? (@.id != null)') AS pl
                            UNION ALL
                            SELECT sl AS lic
                            FROM jsonb_path_query(sbom_results.core, '$.sbom_info.overview_report.steps[*].packages[*].licenses.allowed[*] ? (@.id != null)') AS sl
                        ) lic_set
                        ORDER BY lic ->> 'id'
                    ) al
                ) AS "AllowedLicensesJson",
                (
                    SELECT jsonb_agg(bl.lic)::text
                    FROM (
                        SELECT DISTINCT ON (lic ->> 'id') lic
                        FROM sbom_results
                        CROSS JOIN LATERAL (
                            SELECT pl AS lic
                            FROM jsonb_path_query(sbom_results.core, '$.sbom_info.overview_report.packages[*].licenses.blocked[*] ? (@.id != null)') AS pl
                            UNION ALL
                            SELECT sl AS lic
                            FROM jsonb_path_query(sbom_results.core, '$.sbom_info.overview_report.steps[*].packages[*].licenses.blocked[*] ? (@.id != null)') AS sl
                        ) lic_set
                        ORDER BY lic ->> 'id'
                    ) bl
                ) AS "BlockedLicensesJson"
            FROM file_results l
            """;

        var parameters = new[] { Param("scanId", scanId) };
        var summaryContext = _contextFactory.CreateDbContext();
        try
        {
            summaryContext.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);
            var summary = await summaryContext.Database
                .SqlQueryRaw<ScanSummary>(EscapeBracesForFormat(summarySql), parameters)
                .FirstOrDefaultAsync(cancellationToken);

            // An aggregate without GROUP BY returns one row even when file_results is empty, so
            // that case comes back as SQL zeros with null license lists.
            return summary ?? EmptyScanSummary;
        }
        finally
        {
            if (summaryContext != null)
            {
                await summaryContext.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Lists each distinct blocked license id found in the scan's root and archive documents.
    /// </summary>
    public async Task<List<string>> GetBlockedLicenseIdsByScanId(string scanId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
        cancellationToken.ThrowIfCancellationRequested();

        // There are four branches: root or archive document, combined with top-level or step
        // packages. The inner joins skip files that have no matching result row. The column is
        // named "Value" because EF Core maps scalar raw queries from that column. No ORDER BY is
        // given, so the ids come back in no set order.
        const string sql = """
            SELECT DISTINCT u.lic ->> 'id' AS "Value"
            FROM (
                SELECT jsonb_path_query(
                    COALESCE(sr."CoreScanResult"::jsonb, '{}'::jsonb),
                    '$.sbom_info.overview_report.packages[*].licenses.blocked[*] ? (@.id != null)') AS lic
                FROM files f
                JOIN scan_results sr ON sr."Id" = f."ScanResultId"
                WHERE f."ScanId" = @scanId
                UNION ALL
                SELECT jsonb_path_query(
                    COALESCE(sr."CoreScanResult"::jsonb, '{}'::jsonb),
                    '$.sbom_info.overview_report.steps[*].packages[*].licenses.blocked[*] ? (@.id != null)') AS lic
                FROM files f
                JOIN scan_results sr ON sr."Id" = f."ScanResultId"
                WHERE f."ScanId" = @scanId
                UNION ALL
                SELECT jsonb_path_query(
                    COALESCE(a."CoreScanResult"::jsonb, '{}'::jsonb),
                    '$.sbom_info.overview_report.packages[*].licenses.blocked[*] ? (@.id != null)') AS lic
                FROM files f
                JOIN archive_scan_results a ON a."ScanResultId" = f."ScanResultId"
                WHERE f."ScanId" = @scanId
                UNION ALL
                SELECT jsonb_path_query(
                    COALESCE(a."CoreScanResult"::jsonb, '{}'::jsonb),
                    '$.sbom_info.overview_report.steps[*].packages[*].licenses.blocked[*] ? (@.id != null)') AS lic
                FROM files f
                JOIN archive_scan_results a ON a."ScanResultId" = f."ScanResultId"
                WHERE f."ScanId" = @scanId
            ) u
            WHERE u.lic ->> 'id' IS NOT NULL
            """;

        var parameters = new[] { Param("scanId", scanId) };
        var blockedContext = _contextFactory.CreateDbContext();
        try
        {
            blockedContext.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);
            var values = await blockedContext.Database
                .SqlQueryRaw<string>(EscapeBracesForFormat(sql), parameters)
                .ToListAsync(cancellationToken);

            // This removes any null left after materialization and narrows the element type to
            // non-nullable string.
            var licenseIds = values
                .Where(id => id is not null)
                .Select(id => id!)
                .ToList();

            _logger.LogQueryDiagnostics(licenseIds.Count, false, () => $"scan: {scanId}", "GetBlockedLicenseIdsByScanId");
            return licenseIds;
        }
        finally
        {
            if (blockedContext != null)
            {
                await blockedContext.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// A null value becomes DBNull.Value, because ADO.NET reads a parameter whose Value is null as
    /// unset rather than as SQL NULL.
    /// </summary>
    private static NpgsqlParameter Param(string name, object? value) => new(name, value ?? DBNull.Value);

    /// <summary>
    /// Doubles every '{' and '}' in the SQL text.
    /// Callers must have already finished any intentional composite formatting before calling this.
    /// </summary>
    private static string EscapeBracesForFormat(string sql)
    {
        // Ordinal replacement doubles every brace, so "'{}'" becomes "'{{}}'" and then reads back
        // as literal braces. Running it twice would double them again.
        return sql.Replace("{", "{{", StringComparison.Ordinal).Replace("}", "}}", StringComparison.Ordinal);
    }

    /// <summary>
    /// Deletes archive scan results in chunks of DeleteChunkSize ids through the tenant-aware
    /// delete, and returns the sum of rows each chunk reports.
    /// </summary>
    public async Task<int> DeleteArchiveScanResultsByIds(
        IReadOnlyCollection<string> ids, CancellationToken cancellationToken = default)
    {
        // An empty collection returns 0 without creating a context. A null collection throws here.
        if (ids.Count == 0)
        {
            return 0;
        }

        var context = _contextFactory.CreateDbContext();
        try
        {
            var deleted = 0;

            // Each chunk runs as a separate delete statement. An id repeated in a later chunk
            // finds no row and adds 0, so duplicates never inflate the total.
            foreach (var chunk in ids.Chunk(DeleteChunkSize))
            {
                deleted += await context.ArchiveScanResults
                    .Where(archiveScanResult => chunk.Contains(archiveScanResult.Id))
                    .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
            }

            return deleted;
        }
        finally
        {
            if (context != null)
            {
                await context.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Counts archive results that hang off the scan's completed files. Files without a
    /// ScanResultId are excluded before SelectMany follows the navigation, and AsNoTracking avoids
    /// change tracking for the count.
    /// </summary>
    public async Task<long> CountArchiveScanResults(string scanId, CancellationToken cancellationToken)
    {
        var filesContext = await _contextFactory.CreateDbContextAsync(cancellationToken);
        try
        {
            return await filesContext.Files
                .AsNoTracking()
                .Where(file => file.ScanId == scanId && file.ProcessingState == ProcessingState.Completed && file.ScanResultId != null)
                .SelectMany(file => file.ScanResult!.ArchiveScanResults)
                .LongCountAsync(cancellationToken);
        }
        finally
        {
            if (filesContext != null)
            {
                await filesContext.DisposeAsync();
            }
        }
    }
}
