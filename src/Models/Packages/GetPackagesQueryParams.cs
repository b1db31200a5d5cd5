/*
 * Collects optional filters for a package query; all are nullable and init-only, and any filter
 * left unset reads as null.
 */
namespace Mddso.Common.Models.Packages
{
    public class GetPackagesQueryParams
    {
        /// <summary>
        /// Nullable yet defaulting to false, so it is null only when a caller sets it to null.
        /// </summary>
        public bool? IncludeDirectFiles { get; init; } = false;

        public string? Name { get; init; } = null;

        public string? Ecosystem { get; init; } = null;

        public string? Version { get; init; } = null;

        public List<string>? Vulnerabilities { get; init; } = null;

        public List<string>? LicenseRisks { get; init; } = null;

        public string? Connection { get; init; }

        public string? Repository { get; init; }

        public string? Reference { get; init; }

        public string? ScanId { get; init; }

        public string? StepSha256 { get; init; }

        public string? Search { get; init; }
    }
}
