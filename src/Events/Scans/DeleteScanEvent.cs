/*
 * Log-type bus message asking to delete one or more scans on a storage. Each scan carries its own
 * handling: a force flag, an optional retention time and a scan type.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans;

[Serializable]
public sealed class DeleteScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Storage is not required; null! only suppresses warnings, so it stays null unless set.
    /// </summary>
    public StorageDto Storage { get; set; } = null!;
    public required IEnumerable<ScanDeleteInformation> Scans { get; set; }
}

[Serializable]
public sealed class ScanDeleteInformation
{
    public required string ScanId { get; set; }
    public required DeleteHandling DeleteHandling { get; set; }
}

[Serializable]
public sealed class DeleteHandling
{
    public required bool ForceDelete { get; set; }
    public DateTime? RetentionDateTime { get; set; }
    public required ScanType ScanType { get; set; }
}
