/*
 * Holds two read paths of the file repository: a paged query of files with fields from their scan
 * results, and a stream of de-duplicated SBOM vulnerabilities for one scan. The paged query chains
 * the caller's filter, then search, then sort, then a tie-break on the result value, and then
 * projects and paginates. The stream opens its own context, runs one raw PostgreSQL query, turns
 * each JSON row into a vulnerability as it is read, and logs a row count at the end.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Data.Repositories;

public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
{
    /// <summary>
    /// Runs as a single query with no tracked entities; a file without a scan result still appears,
    /// with its scan-result fields null and IsArchive false.
    /// </summary>
    private static async Task<PaginatedResult<FileWithScanResult>> PaginateFilesWithScanResultAsync(
        FilesDbContext context,
        Expression<Func<File, bool>> filterPredicate,
        QueryOptions queryOptions,
        CancellationToken cancellationToken)
    {
        IQueryable<File> query = context.Files.AsNoTracking().Where(filterPredicate);
        query = ApplySearch(queryOptions, query);
        // Sorting is applied last so the ThenByDescending below extends these keys directly.
        query = ApplySort(queryOptions, query);

        // ApplySort always orders, so the scan-result ordering follows its keys with ThenBy; a
        // second OrderBy would replace the options' sort. Files without a scan result sort as
        // default(ResultI).
        return await ((IOrderedQueryable<File>)query)
            .ThenByDescending(f => f.ScanResult != null ? f.ScanResult.ResultI : default(ResultI))
            .Select(file => new FileWithScanResult
            {
                Id = file.Id,
                ScanResultId = file.ScanResultId,
                CoreEnginesHash = file.ScanResult != null ? file.ScanResult.CoreEnginesHash : null,
                Hash = file.Hash,
                Size = file.Size,
                Name = file.Name,
                ScanId = file.ScanId,
                Path = file.Path,
                PathForDisplay = file.PathForDisplay,
                CoreResultString = file.ScanResult != null ? file.ScanResult.CoreScanResult : null,
                IsArchive = file.ScanResult != null
                    && file.ScanResult.ArchiveScanResults != null
                    && file.ScanResult.ArchiveScanResults.Any(),
                ProcessingState = file.ProcessingState,
                ProgressScan = file.ProgressScan,
                StartTime = file.StreamingStartedTime
            })
            .PaginateObjects(queryOptions, cancellationToken);
    }

    /// <summary>
    /// Streams distinct vulnerability JSON objects for a single scan; the de-duplication
    /// runs inside PostgreSQL. Query diagnostics are logged once the stream completes.
    /// </summary>
    public async IAsyncEnumerable<SbomVulnerability> StreamDistinctVulnerabilitiesByScanId(
        string scanId,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Because this is an async iterator, these checks run on the first MoveNextAsync, not when
        // the method is called.
        ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
        cancellationToken.ThrowIfCancellationRequested();

        // The context lives as long as the enumeration and is disposed when it finishes or when
        // the consumer disposes the enumerator early.
        await using var context = _contextFactory.CreateDbContext();
        // This timeout applies only to this context's commands.
        context.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);

        var rowCount = 0;
        // Only scan results whose JSON has an sbom_info key are read; vulnerabilities with a
        // non-null id come from both the top-level packages and each step's packages. DISTINCT ON
        // keeps one row per id: if two files both report id X, one row comes back, but which copy
        // is unspecified. PostgreSQL requires the ORDER BY to start with the DISTINCT ON
        // expression. The scalar column is aliased Value, the name SqlQueryRaw<string> reads.
        var rows = context.Database
            .SqlQueryRaw<string>(
                EscapeBracesForFormat(
                    "SELECT DISTINCT ON (vuln ->> 'id') vuln::text AS \"Value\"\n" +
                    "FROM (\n" +
                    "    SELECT pv.vuln AS vuln\n" +
                    "    FROM files f\n" +
                    "    JOIN scan_results sr ON sr.\"Id\" = f.\"ScanResultId\"\n" +
                    "    CROSS JOIN LATERAL (\n" +
                    "        SELECT sr.\"CoreScanResult\"::jsonb AS doc\n" +
                    "        WHERE (sr.\"CoreScanResult\"::jsonb) ? 'sbom_info'\n" +
                    "    ) src\n" +
                    "    CROSS JOIN LATERAL (\n" +
                    "        SELECT ev AS vuln\n" +
                    "        FROM jsonb_path_query(src.doc,\n" +
                    "            '$.sbom_info.overview_report.packages[*].vulnerabilities[*] ? (@.id != null)') AS ev\n" +
                    "        UNION ALL\n" +
                    "        SELECT esv AS vuln\n" +
                    "        FROM jsonb_path_query(src.doc,\n" +
                    "            '$.sbom_info.overview_report.steps[*].packages[*].vulnerabilities[*] ? (@.id != null)') AS esv\n" +
                    "    ) pv\n" +
                    "    WHERE f.\"ScanId\" = @scanId\n" +
                    ") all_vulns\n" +
                    "ORDER BY vuln ->> 'id'"),
                Param("scanId", scanId))
            .AsAsyncEnumerable()
            .WithCancellation(cancellationToken);

        // Rows are fetched as the consumer pulls them, not buffered up front.
        await foreach (var json in rows)
        {
            // Null or empty rows are skipped and not counted.
            if (string.IsNullOrEmpty(json))
            {
                continue;
            }

            // Malformed JSON makes this throw and ends the stream; a literal null yields null and
            // is skipped below.
            var vulnerability = JsonSerializer.Deserialize<SbomVulnerability>(json);
            if (vulnerability == null)
            {
                continue;
            }

            rowCount++;
            yield return vulnerability;
        }

        // Only reached when the whole stream is enumerated, so an early stop or cancellation
        // writes no log.
        RepositoryLoggerExtensions.LogQueryDiagnostics(
            _logger, rowCount, false, () => scanId, "StreamDistinctVulnerabilitiesByScanId");
    }
}
