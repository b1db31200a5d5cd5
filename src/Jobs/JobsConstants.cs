/*
 * ArchivesRetentionPeriod is read once at type initialization and truncated to whole seconds, so
 * 90.9 seconds becomes 90.
 */
using Mddso.Common.Classes;

namespace Mddso.Common.Jobs;

public class JobsConstants
{
    public const string CleanupArchiveJobName = "CleanupArchiveJob";
    public const string CleanUpArchiveTriggerKey = "CleanupArchiveJob-periodic";
    public static readonly int ArchivesRetentionPeriod = (int)CommonEnvironmentVariables.ScanTemporaryArchivesRetentionInSeconds.TotalSeconds;
    public const string MaintenanceJobsGroup = "Maintenance";
}
