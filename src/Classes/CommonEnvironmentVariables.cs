/*
 * Reads process-wide settings from environment variables once, in the static constructor, and
 * exposes them as read-only static properties. Changes to the environment after the class is first
 * used are not seen. Numeric settings fall back to fixed defaults when the variable is unset or
 * not a whole number, and flags are set only for specific values. The object data root is resolved
 * to a full path or left null, and GetStagingRoot turns it into an existing directory on demand,
 * throwing if it is missing or cannot be created.
 */
using jalridex.mdcs.common;

namespace Mddso.Common.Classes;


public static class CommonEnvironmentVariables
{
    /// <summary>
    /// These defaults apply when the matching variable is absent or does not parse; the millisecond
    /// and second values are turned into TimeSpan values below.
    /// </summary>
    private const int FallBackGrpcPort = 5051;
    private const string FallBackSpdxContextV3 = "https://spdx.org/rdf/3.0.1/spdx-context.jsonld";
    private const int DiscoveryThrottleFileCountFallback = 5000;
    private const int DiscoveryThrottleTimeInMillisecondsFallback = 120;
    private const int DefaultScanTemporaryArchivesRetentionInSeconds = 3600;
    private const int DefaultInternalFileTransferConcurrencyLimit = 16;
    private const int DefaultHeartbeatIntervalMs = 2000;
    private const int DefaultMaxConcurrentDiscoveries = 4;
    private const string SslCertificateValidationEnvironmentVariable = "MD_CORE_CERTIFICATE_VALIDATION";
    
    private const string GrpcHttpPortEnvironmentVariable = "MDSSC_GRPC_PORT";
    private const string SpdxV3ContextUrlEnvironmentVariable = "SPDX_V3_CONTEXT_URL";
    private const string DetailedTraceLoggingEnvironmentVariable = "MDSSC_DETAILED_TRACE_LOGGING";
    private const string ScalarUIEnvironmentVariable = "IS_SCALAR_UI_ENABLED";
    private const string DiscoveryThrottleFileCountEnvironmentVariable = "MDSSC_DISCOVERY_THROTTLE_FILE_COUNT";
    private const string DiscoveryThrottleTimeInMillisecondsEnvironmentVariable = "MDSSC_DISCOVERY_THROTTLE_TIME_IN_MILLISECONDS";
    private const string ScanTemporaryArchivesRetentionInSecondsEnvironmentVariable = "SCAN_TMP_ARCHIVE_RETENTION_SECONDS";
    private const string InternalFileTransferConcurrencyLimitEnvironmentVariable = "MDSSC_INTERNAL_FILE_TRANSFER_CONCURRENCY_LIMIT";
    private const string HeartbeatIntervalEnvironmentVariable = "MDSSC_HEARTBEAT_INTERVAL_MS";
    private const string CrossDomainCopyEntireGitCommitHistoryEnvironmentVariable = "CROSS_DOMAIN_COPY_ENTIRE_GIT_COMMIT_HISTORY";
    private const string ObjectDataRootEnvironmentVariable = "MDSSC_OBJECT_DATA_ROOT";
    private const string MaxConcurrentDiscoveriesEnvironmentVariable = "MDSSC_MAX_CONCURRENT_DISCOVERIES";

    public static bool IsSslCertificateValidationIgnored { get; }
    public static int GrpcHttpPort { get; }
    public static string SpdxV3ContextUrl { get; }
    public static bool IsDetailedTraceLoggingEnabled { get; }
    public static bool IsScalarUIEnabled { get; }
    public static int DiscoveryThrottleFileCount { get; }
    public static TimeSpan DiscoveryThrottleTimeInMilliseconds { get; }
    public static TimeSpan ScanTemporaryArchivesRetentionInSeconds { get; }
    public static int InternalFileTransferConcurrencyLimit { get; }
    public static TimeSpan HeartbeatInterval { get; }
    public static bool IsCrossDomainCopyEntireGitCommitHistoryEnabled { get; }
    public static string? ObjectDataRoot { get; }
    public static int MaxConcurrentDiscoveries { get; }

    static CommonEnvironmentVariables()
    {
        IsSslCertificateValidationIgnored = IsSslCertificateValidationDisabled();
        
        var grpcHttpPort = Environment.GetEnvironmentVariable(GrpcHttpPortEnvironmentVariable);
        // A value such as "abc" fails to parse and gives 5051; no range check is made, so "0" or
        // "-1" is kept.
        GrpcHttpPort = grpcHttpPort != null && int.TryParse(grpcHttpPort, out var parsedGrpcPort)
            ? parsedGrpcPort : FallBackGrpcPort;
        // The fallback applies only when the variable is unset; a variable set to an empty value
        // keeps the empty string.
        SpdxV3ContextUrl = Environment.GetEnvironmentVariable(SpdxV3ContextUrlEnvironmentVariable) ?? FallBackSpdxContextV3;
        IsDetailedTraceLoggingEnabled = GetIsDetailedTraceLoggingEnabled();
        IsScalarUIEnabled = IsScalarUIActivated();

        // int.TryParse on null returns false, so an unset variable takes the fallback of 5000.
        DiscoveryThrottleFileCount = int.TryParse(Environment.GetEnvironmentVariable(DiscoveryThrottleFileCountEnvironmentVariable),
            out var discoveryThrottleFileCount) ? discoveryThrottleFileCount : DiscoveryThrottleFileCountFallback;

        // Any parsed integer is accepted, including zero or a negative number; "250" gives 250 ms.
        DiscoveryThrottleTimeInMilliseconds = int.TryParse(
            Environment.GetEnvironmentVariable(DiscoveryThrottleTimeInMillisecondsEnvironmentVariable),
            out var discoveryThrottleTimeInMilliseconds)
            ? TimeSpan.FromMilliseconds(discoveryThrottleTimeInMilliseconds)
            : TimeSpan.FromMilliseconds(DiscoveryThrottleTimeInMillisecondsFallback);

        // "600" gives ten minutes; unset gives one hour.
        ScanTemporaryArchivesRetentionInSeconds = int.TryParse(
            Environment.GetEnvironmentVariable(ScanTemporaryArchivesRetentionInSecondsEnvironmentVariable),
            out var parsedScanTemporaryArchivesRetentionInSeconds)
            ? TimeSpan.FromSeconds(parsedScanTemporaryArchivesRetentionInSeconds)
            : TimeSpan.FromSeconds(DefaultScanTemporaryArchivesRetentionInSeconds);

        InternalFileTransferConcurrencyLimit = int.TryParse(
            Environment.GetEnvironmentVariable(InternalFileTransferConcurrencyLimitEnvironmentVariable),
            out var internalFileTransferConcurrencyLimit)
            ? internalFileTransferConcurrencyLimit
            : DefaultInternalFileTransferConcurrencyLimit;

        // HeartbeatThrottle reads this; unset gives two seconds.
        HeartbeatInterval = int.TryParse(
            Environment.GetEnvironmentVariable(HeartbeatIntervalEnvironmentVariable),
            out var heartbeatIntervalMs)
            ? TimeSpan.FromMilliseconds(heartbeatIntervalMs)
            : TimeSpan.FromMilliseconds(DefaultHeartbeatIntervalMs);

        IsCrossDomainCopyEntireGitCommitHistoryEnabled = GetIsCrossDomainCopyEntireGitCommitHistoryEnabled();
        ObjectDataRoot = GetObjectDataRoot();

        // Unlike the other numbers, this one must be positive: "0" or "-2" falls back to 4.
        MaxConcurrentDiscoveries =
            int.TryParse(Environment.GetEnvironmentVariable(MaxConcurrentDiscoveriesEnvironmentVariable), out var maxConcurrentDiscoveries) && maxConcurrentDiscoveries > 0
                ? maxConcurrentDiscoveries
                : DefaultMaxConcurrentDiscoveries;
    }

    private static string? GetObjectDataRoot()
    {
        var rawValue = Environment.GetEnvironmentVariable(ObjectDataRootEnvironmentVariable);
        // Blank or unset means no object data root, and GetStagingRoot will then throw.
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return null;
        }

        try
        {
            // On Windows a relative or drive-relative value is not used, and a fixed path takes
            // its place.
            if (OperatingSystem.IsWindows() && !Path.IsPathFullyQualified(rawValue))
            {
                rawValue = "/Windows/temp/mdssc-object-data";
            }

            // GetFullPath resolves a relative value against the current directory, so "data" under
            // /app becomes /app/data.
            var fullPath = Path.GetFullPath(rawValue);
            return Path.IsPathRooted(fullPath) ? fullPath : null;
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // A malformed path counts as not configured, so it does not throw out of the static
            // constructor, where an exception would make the whole class unusable.
            return null;
        }
    }

    /// <summary>
    /// Returns the configured root after making sure the directory exists; CreateDirectory does
    /// nothing if it is already there. A missing setting and a failed creation both surface as
    /// InvalidOperationException, and the second keeps the original exception as its inner
    /// exception.
    /// </summary>
    public static string GetStagingRoot()
    {
        var root = ObjectDataRoot
            ?? throw new InvalidOperationException(
                $"{ObjectDataRootEnvironmentVariable} is not configured.");
        try
        {
            Directory.CreateDirectory(root);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or NotSupportedException or ArgumentException)
        {
            throw new InvalidOperationException(
                $"Failed to create staging directory configured by {ObjectDataRootEnvironmentVariable}.", exception);
        }
        return root;
    }

    private static bool IsSslCertificateValidationDisabled()
    {
        var environmentalVariable = Environment.GetEnvironmentVariable(SslCertificateValidationEnvironmentVariable);
        // The text may appear anywhere in the value and case is ignored, so "ignoreallerrors" or a
        // longer value containing it both disable validation.
        return !environmentalVariable.IsNullOrWhiteSpace() &&
               environmentalVariable.Contains("IgnoreAllErrors", StringComparison.InvariantCultureIgnoreCase);
    }

    private static bool IsScalarUIActivated()
    {
        var environmentalVariable = Environment.GetEnvironmentVariable(ScalarUIEnvironmentVariable);
        // Only the word "true", in any case, turns it on; "1" or "yes" leave it off.
        return !environmentalVariable.IsNullOrWhiteSpace() &&
               environmentalVariable.Equals("true", StringComparison.InvariantCultureIgnoreCase);
    }

    private static bool GetIsDetailedTraceLoggingEnabled()
    {
        var environmentalVariable = Environment.GetEnvironmentVariable(DetailedTraceLoggingEnvironmentVariable);
        // Same rule as the Scalar UI flag: only "true", in any case, enables it.
        return !environmentalVariable.IsNullOrWhiteSpace() &&
               environmentalVariable.Equals("true", StringComparison.InvariantCultureIgnoreCase);
    }

    private static bool GetIsCrossDomainCopyEntireGitCommitHistoryEnabled()
    {
        var environmentalVariable = Environment.GetEnvironmentVariable(CrossDomainCopyEntireGitCommitHistoryEnvironmentVariable);
        return !environmentalVariable.IsNullOrWhiteSpace() &&
               environmentalVariable.Equals("true", StringComparison.InvariantCultureIgnoreCase);
    }
}
