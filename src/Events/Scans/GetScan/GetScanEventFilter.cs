/*
 * Holds the filter criteria for scan queries, all init-only. ScanId, ScanType and ScanningState
 * accept several values. No member is required, so even the non-nullable strings and ScanId can
 * arrive null.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Scans.GetScan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class GetScanEventFilter
{
    public IEnumerable<string>    ScanId { get; init; }
    public string            Name { get; init; }
    public IEnumerable<ScanType>? ScanType { get; init; }
    public DiscoveryState?   DiscoveryState { get; init; }
    public IEnumerable<ScanningState>?   ScanningState { get; init; }
    public DateTime?         StopTime { get; init; }
    public string            StorageId { get; init; }
    public SortDirectionFilter?     SortDirection { get; init; }
    public ScanDateFilter? ScanStart { get; init; }
    public ScanDateFilter? ScanFinish { get; init; }
}
