/*
 * Streams per-scan data out of PostgreSQL one row at a time. StreamSbomInfoByScanId yields
 * SbomInfo objects taken from each file's scan result and from its archived sub-results.
 * StreamFileStatisticsProjectionsByScanId yields one statistics row per file, with malware and
 * secret flags, a vulnerability list and an aggregate of its archived children. Both methods
 * validate the scan id, open their own context from the factory, and enumerate a raw SQL query.
 * They count rows and log diagnostics after the last row. As async iterators, neither runs any
 * code until the caller starts enumerating.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Repositories
{
    public sealed partial class FileAdvancedRepository : IFileAdvancedRepository
    {
        /// <inheritdoc />
        public async IAsyncEnumerable<SbomInfo> StreamSbomInfoByScanId(string scanId,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Because this is an async iterator, the argument check and cancellation check run on
            // the first MoveNextAsync, not when the method is called.
            ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
            cancellationToken.ThrowIfCancellationRequested();

            // The context belongs to this enumeration alone and is disposed when the iterator
            // finishes or the consumer disposes the enumerator early.
            await using var context = _contextFactory.CreateDbContext();
            // The raw SQL text contains braces in the #> path literals, and it is passed through
            // EscapeBracesForFormat before execution.
            context.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);

            // The file's own SbomInfo plus SbomInfo collected from every archived sub-file are unioned
            // and deserialized into the SbomInfo model.
            const string sql = @"SELECT src.""SbomInfo""::text AS ""Value""
FROM (
    SELECT sr.""CoreScanResult""::jsonb #> '{sbom_info}' AS ""SbomInfo""
    FROM files f
    LEFT JOIN scan_results sr ON sr.""Id"" = f.""ScanResultId""
    WHERE f.""ScanId"" = @scanId
    UNION ALL
    SELECT a.""CoreScanResult""::jsonb #> '{sbom_info}' AS ""SbomInfo""
    FROM files f
    JOIN archive_scan_results a ON a.""ScanResultId"" = f.""ScanResultId""
    WHERE f.""ScanId"" = @scanId
        AND f.""ScanResultId"" IS NOT NULL
        AND (a.""CoreScanResult""::jsonb #> '{sbom_info}') IS NOT NULL
) src";

            // The first branch uses a LEFT JOIN, so a file without a scan result still contributes
            // a null row. The archive branch drops null sbom_info. Example: one file with a result
            // and three archive rows carrying sbom_info, plus one file without a result, gives
            // five rows, and one of them is null.
            int rowCount = 0;
            await foreach (var raw in context.Database
                .SqlQueryRaw<string>(EscapeBracesForFormat(sql), Param("scanId", scanId))
                .AsAsyncEnumerable()
                .WithCancellation(cancellationToken))
            {
                rowCount++;
                // A null or empty value yields a null element instead of being skipped, so
                // consumers must expect null entries in the stream.
                yield return string.IsNullOrEmpty(raw)
                    ? null
                    : System.Text.Json.JsonSerializer.Deserialize<SbomInfo>(raw);
            }

            // This runs only when enumeration reaches the end. It is skipped if the consumer stops
            // early or cancellation throws. The lambda defers reading scanId until the logger
            // needs it.
            _logger.LogQueryDiagnostics(rowCount, false, () => scanId, nameof(StreamSbomInfoByScanId));
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<FileStatisticsProjection> StreamFileStatisticsProjectionsByScanId(string scanId,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The same deferred-validation rule applies here, because this method is also an async
            // iterator.
            ArgumentException.ThrowIfNullOrWhiteSpace(scanId);
            cancellationToken.ThrowIfCancellationRequested();

            // A private context with the long stream timeout is used, as in the SBOM stream. The
            // aggregation query can take longer than usual.
            await using var context = _contextFactory.CreateDbContext();
            context.Database.SetCommandTimeout(StreamCommandTimeoutSeconds);

            // Only vulnerabilities are extracted from the sbom_info JSONB column.
            // Nested sbom_info.overview_report.steps[] steps are unioned with packages[] via
            // UNION ALL before jsonb_agg so we don't put a set-returning
            // jsonb_path_query inside an aggregate filter (PostgreSQL forbids set-returning
            // functions as direct arguments of aggregates).
            const string sql = @"SELECT
    (sr.""CoreScanResult"" IS NOT NULL) AS ""HasCoreResult"",
    COALESCE((sr.""CoreScanResult""::jsonb #>> '{process_info,blocked_reason}') LIKE '%Infected%', false) AS ""IsMalware"",
    COALESCE((sr.""CoreScanResult""::jsonb #>> '{process_info,blocked_reason}') LIKE '%Sensitive Data Found%', false) AS ""HasSecrets"",
    (
        SELECT COALESCE(jsonb_agg(jsonb_build_object('id', u.v ->> 'id', 'severity', u.v ->> 'severity')), '[]'::jsonb)::text
        FROM (
            SELECT pv AS v
            FROM jsonb_path_query(
                COALESCE(sr.""CoreScanResult""::jsonb, '{}'::jsonb),
                '$.sbom_info.overview_report.packages[*].vulnerabilities[*] ? (@.id != null)') AS pv
            UNION ALL
            SELECT sv AS v
            FROM jsonb_path_query(
                COALESCE(sr.""CoreScanResult""::jsonb, '{}'::jsonb),
                '$.sbom_info.overview_report.steps[*].packages[*].vulnerabilities[*] ? (@.id != null)') AS sv
        ) u
    ) AS ""VulnerabilitiesJson"",
    COALESCE(child.""ExtractedFileCount"", 0)::int AS ""ExtractedFileCount"",
    child.""ExtractedFilesJson"" AS ""ExtractedFilesJson"",
    f.""ProcessingState""::int AS ""ProcessingState""
FROM files f
LEFT JOIN scan_results sr ON sr.""Id"" = f.""ScanResultId""
LEFT JOIN LATERAL (
    SELECT
        COUNT(*) AS ""ExtractedFileCount"",
        jsonb_agg(
            jsonb_build_object(
                'isMalware', COALESCE((a.""CoreScanResult""::jsonb #>> '{process_info,blocked_reason}') LIKE '%Infected%', false),
                'hasSecrets', COALESCE((a.""CoreScanResult""::jsonb #>> '{process_info,blocked_reason}') LIKE '%Sensitive Data Found%', false),
                'vulnerabilities', (
                    SELECT COALESCE(jsonb_agg(jsonb_build_object('id', cu.v ->> 'id', 'severity', cu.v ->> 'severity')), '[]'::jsonb)
                    FROM (
                        SELECT cpv AS v
                        FROM jsonb_path_query(
                            COALESCE(a.""CoreScanResult""::jsonb, '{}'::jsonb),
                            '$.sbom_info.overview_report.packages[*].vulnerabilities[*] ? (@.id != null)') AS cpv
                        UNION ALL
                        SELECT csv AS v
                        FROM jsonb_path_query(
                            COALESCE(a.""CoreScanResult""::jsonb, '{}'::jsonb),
                            '$.sbom_info.overview_report.steps[*].packages[*].vulnerabilities[*] ? (@.id != null)') AS csv
                    ) cu
                )
            )
        )::text AS ""ExtractedFilesJson""
    FROM archive_scan_results a
    WHERE a.""ScanResultId"" = f.""ScanResultId""
) child ON TRUE
WHERE f.""ScanId"" = @scanId
ORDER BY f.""Id""";

            // Rows are ordered by file id, so repeated streams of the same scan yield files in a
            // stable order.
            int rowCount = 0;
            // Columns are aliased to the projection's property names. If a file has no archive
            // rows, COUNT gives 0 while jsonb_agg gives NULL, so ExtractedFileCount is 0 and
            // ExtractedFilesJson is null. VulnerabilitiesJson is '[]' rather than null. IsMalware
            // and HasSecrets are false when blocked_reason is missing.
            await foreach (var row in context.Database
                .SqlQueryRaw<FileStatisticsProjection>(EscapeBracesForFormat(sql), Param("scanId", scanId))
                .AsAsyncEnumerable()
                .WithCancellation(cancellationToken))
            {
                // Rows are passed through unchanged. The count feeds only the closing diagnostics
                // call.
                rowCount++;
                yield return row;
            }

            // As with the SBOM stream, this is reached only after full enumeration.
            _logger.LogQueryDiagnostics(rowCount, false, () => scanId, nameof(StreamFileStatisticsProjectionsByScanId));
        }

    }
}
