/*
 * Fixed, readable reasons for a failed cross-domain transfer, covering disabled or missing
 * configuration, storage and credentials, invalid headers, scanning, file download and transfer,
 * bundle reconstruction, pushing, pull requests and unexpected errors.
 */
namespace Mddso.Common.Data.Entities
{
    public static class CrossDomainLogFailures
    {
        public const string GlobalConfigDisabled = "Global configuration is disabled";
        public const string StorageNotFound = "Storage was not found";
        public const string ScanBlocked = "Scan was blocked";
        public const string CredentialsNotFound = "Credentials were not found";
        public const string InvalidHeaders = "Headers are invalid";
        public const string FileDownloadFailed = "File download failed";
        public const string FileTransferFailed = "File transfer failed";
        public const string BundleReconstructionFailed = "Bundle reconstruction failed";
        public const string PushFailed = "Push operation failed";
        public const string PullRequestFailed = "Pull request failed";
        public const string HighsideConfigNotFound = "Highside configuration was not found";
        public const string UnexpectedError = "An unexpected error occurred";
        public const string ScanFailed = "Scan operation failed";
        /// <summary>
        /// Cancellation has its own reason, separate from ScanFailed and ScanBlocked, so a stopped
        /// scan reads differently from one that errored or was blocked.
        /// </summary>
        public const string ScanCancelled = "Scan was cancelled";
    }
}
