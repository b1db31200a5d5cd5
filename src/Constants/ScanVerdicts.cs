namespace Mddso.Common.Constants
{
    /// <summary>
    /// Represents the different possibilities an early core result has for a scan step.
    /// </summary>
    public static class ScanVerdicts
    {
        /// <summary>
        /// These strings are matched as substrings inside the blocked reason and result text of the
        /// core scan result, so they must match that text exactly.
        /// </summary>
        public const string CoreScanResultMalwareFound = "Infected";

        public const string CoreScanResultSecretFound = "Sensitive Data Found";

        public const string CoreScanResultVulnerabilitiesFound = "Vulnerable Verdict by SBOM";

        public const string LicenseRiskVulnerabilitiesFound = "License Risk Verdict by SBOM";
    }
}
