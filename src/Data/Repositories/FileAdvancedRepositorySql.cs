namespace Mddso.Common.Data.Repositories;

/// <summary>Raw SQL for the file / scan-result read path.</summary>
internal static class FileAdvancedRepositorySql
{
    /// <summary>
    /// Aggregate list projection, paginated with OFFSET/LIMIT. One round trip; vulnerability and
    /// license lists are aggregated per file.
    /// </summary>
    public const string GetFileAggregates = """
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
                    /**CHILDREN**/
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
            /**SEARCH**/
        ORDER BY sr."ResultI" DESC, f."Id"
        OFFSET @skip
        LIMIT @take
        """;

    /// <summary>Inner query body injected into the aggregate query via the <c>/**CHILDREN**/</c> placeholder when children are included.</summary>
    public const string FileAggregatesChildren = """
        UNION ALL
                    SELECT a."CoreScanResult"::jsonb AS doc
                    FROM archive_scan_results a
                    WHERE a."ScanResultId" = f."ScanResultId"
                        AND a."CoreScanResult" IS NOT NULL
        """;

    /// <summary>
    /// Returns one row per file of the scan, in file id order, with no paging and no blocked flag,
    /// unlike the aggregate query. VulnerabilitiesJson keeps only the id and severity of package
    /// and step-package vulnerabilities without deduplication. It is '[]' rather than null when
    /// there are none, because COALESCE wraps the aggregate. The child lateral always yields one
    /// row: for a file with no archive children, ExtractedFileCount is 0 while ExtractedFilesJson
    /// is null, since jsonb_agg over no rows gives null. Each child entry repeats the malware,
    /// secret and vulnerability checks on the child's own document.
    /// </summary>
    public const string StreamFileStatisticsProjections = """
        SELECT
            (sr."CoreScanResult" IS NOT NULL) AS "HasCoreResult",
            COALESCE((sr."CoreScanResult"::jsonb #>> '{process_info,blocked_reason}') LIKE '%Infected%', false) AS "IsMalware",
            COALESCE((sr."CoreScanResult"::jsonb #>> '{process_info,blocked_reason}') LIKE '%Sensitive Data Found%', false) AS "HasSecrets",
            (
                SELECT COALESCE(jsonb_agg(jsonb_build_object('id', u.v ->> 'id', 'severity', u.v ->> 'severity')), '[]'::jsonb)::text
                FROM (
                    SELECT pv AS v
                    FROM jsonb_path_query(
                        COALESCE(sr."CoreScanResult"::jsonb, '{}'::jsonb),
                        '$.sbom_info.overview_report.packages[*].vulnerabilities[*] ? (@.id != null)') AS pv
                    UNION ALL
                    SELECT sv AS v
                    FROM jsonb_path_query(
                        COALESCE(sr."CoreScanResult"::jsonb, '{}'::jsonb),
                        '$.sbom_info.overview_report.steps[*].packages[*].vulnerabilities[*] ? (@.id != null)') AS sv
                ) u
            ) AS "VulnerabilitiesJson",
            COALESCE(child."ExtractedFileCount", 0)::int AS "ExtractedFileCount",
            child."ExtractedFilesJson" AS "ExtractedFilesJson",
            f."ProcessingState"::int AS "ProcessingState"
        FROM files f
        LEFT JOIN scan_results sr ON sr."Id" = f."ScanResultId"
        LEFT JOIN LATERAL (
            SELECT
                COUNT(*) AS "ExtractedFileCount",
                jsonb_agg(
                    jsonb_build_object(
                        'isMalware', COALESCE((a."CoreScanResult"::jsonb #>> '{process_info,blocked_reason}') LIKE '%Infected%', false),
                        'hasSecrets', COALESCE((a."CoreScanResult"::jsonb #>> '{process_info,blocked_reason}') LIKE '%Sensitive Data Found%', false),
                        'vulnerabilities', (
                            SELECT COALESCE(jsonb_agg(jsonb_build_object('id', cu.v ->> 'id', 'severity', cu.v ->> 'severity')), '[]'::jsonb)
                            FROM (
                                SELECT cpv AS v
                                FROM jsonb_path_query(
                                    COALESCE(a."CoreScanResult"::jsonb, '{}'::jsonb),
                                    '$.sbom_info.overview_report.packages[*].vulnerabilities[*] ? (@.id != null)') AS cpv
                                UNION ALL
                                SELECT csv AS v
                                FROM jsonb_path_query(
                                    COALESCE(a."CoreScanResult"::jsonb, '{}'::jsonb),
                                    '$.sbom_info.overview_report.steps[*].packages[*].vulnerabilities[*] ? (@.id != null)') AS csv
                            ) cu
                        )
                    )
                )::text AS "ExtractedFilesJson"
            FROM archive_scan_results a
            WHERE a."ScanResultId" = f."ScanResultId"
        ) child ON TRUE
        WHERE f."ScanId" = @scanId
        ORDER BY f."Id"
        """;

    /// <summary>
    /// Returns each vulnerability object as text in a Value column, one row per distinct id across
    /// the scan's files, sorted by id. Only top-level scan_results documents that have an sbom_info
    /// key are read, so archive child documents are not included, and the inner join drops files
    /// without a scan result. When an id occurs more than once, in one file or in several, DISTINCT
    /// ON keeps just one of those objects. Example: two files both listing X and one listing Y give
    /// two rows, X then Y.
    /// </summary>
    public const string StreamDistinctVulnerabilities = """
        SELECT DISTINCT ON (vuln ->> 'id') vuln::text AS "Value"
        FROM (
            SELECT pv.vuln AS vuln
            FROM files f
            JOIN scan_results sr ON sr."Id" = f."ScanResultId"
            CROSS JOIN LATERAL (
                SELECT sr."CoreScanResult"::jsonb AS doc
                WHERE (sr."CoreScanResult"::jsonb) ? 'sbom_info'
            ) src
            CROSS JOIN LATERAL (
                SELECT ev AS vuln
                FROM jsonb_path_query(src.doc,
                    '$.sbom_info.overview_report.packages[*].vulnerabilities[*] ? (@.id != null)') AS ev
                UNION ALL
                SELECT esv AS vuln
                FROM jsonb_path_query(src.doc,
                    '$.sbom_info.overview_report.steps[*].packages[*].vulnerabilities[*] ? (@.id != null)') AS esv
            ) pv
            WHERE f."ScanId" = @scanId
        ) all_vulns
        ORDER BY vuln ->> 'id'
        """;

    /// <summary>Server-side scan summary via jsonb_path fold. One round trip; only aggregates returned.</summary>
    public const string GetScanSummary = """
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

    /// <summary>
    /// Yields each sbom_info object as text in a Value column: one row for every file of the scan,
    /// plus one for each archive child whose document has sbom_info. There is no ORDER BY, so the
    /// row order is not fixed. File rows are not filtered, so a file with no scan result or no
    /// sbom_info still produces a row whose Value is null, whereas child rows without sbom_info are
    /// left out. Example: two files, one of which has three children holding sbom_info, give five
    /// rows.
    /// </summary>
    public const string StreamSbomInfo = """
        SELECT src."SbomInfo"::text AS "Value"
        FROM (
            SELECT sr."CoreScanResult"::jsonb #> '{sbom_info}' AS "SbomInfo"
            FROM files f
            LEFT JOIN scan_results sr ON sr."Id" = f."ScanResultId"
            WHERE f."ScanId" = @scanId
            UNION ALL
            SELECT a."CoreScanResult"::jsonb #> '{sbom_info}' AS "SbomInfo"
            FROM files f
            JOIN archive_scan_results a ON a."ScanResultId" = f."ScanResultId"
            WHERE f."ScanId" = @scanId
                AND f."ScanResultId" IS NOT NULL
                AND (a."CoreScanResult"::jsonb #> '{sbom_info}') IS NOT NULL
        ) src
        """;

    /// <summary>
    /// Returns the distinct blocked license ids as text in a Value column, gathered from both
    /// package and step-package license lists of the scan's files and their archive children.
    /// Because the joins are inner joins, only files with a scan result row feed the first two
    /// branches, and only files with children feed the last two. With no ORDER BY, the order of the
    /// ids is not fixed. Example: a file blocking X and Y plus a child blocking Y yields two rows,
    /// X and Y.
    /// </summary>
    public const string GetBlockedLicenseIds = """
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
}
