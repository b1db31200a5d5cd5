/*
 * Holds a scan's summary: blocked reason, result code, discovery start time, per-severity counts,
 * overview report, licences and upload and scan progress, all fixed at initialisation except
 * Licenses.
 */
using System;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Models;

[Serializable]
public class ScanResultsSummarize
{
    public string? BlockedReason { get; init; }
    
    public required int ScanAllResultI { get; init; }

    public required DateTime DiscoveryStarted { get; init; }
    
    public required int Critical { get; init; }

    public required int High { get; init; }

    public required int Medium { get; init; }

    public required int Low { get; init; }

    /// <summary>
    /// Required, but callers may still set it to null.
    /// </summary>
    public required int? Unknown { get; init; }

    /// <summary>
    /// Qualified so it binds to the infrastructure type rather than this namespace's own
    /// OverviewReport, which would otherwise win.
    /// </summary>
    public jalridex.mdss.core.infrastructure.OverviewReport? OverviewReport { get; init; }

    public jalridex.mdss.core.infrastructure.Licenses? Licenses { get; set; }

    public int? UploadProgress { get; init; }

    public int? ScanProgress { get; init; }
}
