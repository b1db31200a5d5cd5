/*
 * Records, per scan, frozen copies of the workflow, its statistics, storage, scan pool, failover
 * pool and scan instances as they were when the scan ran. These copies are stored as jsonb next to
 * the ids of the live rows. Navigation properties still link to the live Workflow, ScanPool and
 * WorkflowStatistics rows, so the copies survive later edits. Deleting the workflow only clears
 * WorkflowId, while deleting the linked statistics removes the snapshot. FileDefinition and
 * ConfigurableBlockingStrategy are small holders for a blocking strategy and two flags that treat
 * files with sensitive data or vulnerabilities as blocked.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Projections;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Data.Entities;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public class ScanWorkflowSnapshot : IAuditable
{
    public required string Id { get; init; }
    public required long StartTimestamp { get; init; }
    public required long StopTimestamp { get; init; }
    /// <summary>
    /// ScanId is indexed in the configuration below so snapshots can be looked up by scan.
    /// </summary>
    public required string ScanId { get; init; }
    public string? WorkflowId { get; init; }
    public string? StorageId { get; init; }
    public string? ScanPoolId { get; init; }
    public string? FailoverScanPoolId { get; init; }
    public string? WorkflowStatisticsId { get; init; }
    public required WorkflowDto WorkflowSnapshot { get; init; }
    public required WorkflowStatisticsDto WorkflowStatisticsSnapshot { get; init; }
    public NewStorage? StorageSnapshot { get; init; }
    public required ScanPoolDto ScanPoolSnapshot { get; init; }
    public ScanPoolDto? FailOverScanPoolSnapshot { get; init; }
    /// <summary>
    /// Being required, the property must still be set in every object initializer; the empty array
    /// is only its starting value.
    /// </summary>
    public required IEnumerable<ScanInstanceDto> ScanInstancesSnapshot { get; init; } = Array.Empty<ScanInstanceDto>();
    public IEnumerable<ScanInstanceDto> FailOverScanInstancesSnapshot { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }

    //Navigation properties
    public ScanCompositeProjectionSql Scan { get; init; }
    public Workflow? Workflow { get; init; }
    public ScanPool? ScanPool { get; init; }
    public ScanPool? FailOverScanPool { get; init; }
    public WorkflowStatistics? WorkflowStatistics { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
sealed internal class FileDefinition
{
    public required FileBlockingStrategy BlockingStrategy { get; init; }
    public required ConfigurableBlockingStrategy ConfigurableBlockingStrategy { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
sealed internal class ConfigurableBlockingStrategy
{
    public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
    public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
}

/// <summary>
/// Entity type configuration for ScanWorkflowSnapshot.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class ScanWorkflowSnapshotEntityTypeConfiguration : IEntityTypeConfiguration<ScanWorkflowSnapshot>
{
    private readonly string JsonBType = "jsonb";

    public void Configure(EntityTypeBuilder<ScanWorkflowSnapshot> builder)
    {
        builder.ToTable("scan_workflow_snapshots");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.StartTimestamp);
        builder.Property(x => x.StopTimestamp);
        builder.Property(x => x.ScanId);
        builder.Property(x => x.WorkflowId);
        builder.Property(x => x.StorageId);
        builder.Property(x => x.ScanPoolId);
        builder.Property(x => x.FailoverScanPoolId);
        builder.Property(x => x.WorkflowStatisticsId);
        builder.Property(x => x.WorkflowSnapshot).HasColumnType(JsonBType);
        builder.Property(x => x.WorkflowStatisticsSnapshot).HasColumnType(JsonBType);
        builder.Property(x => x.StorageSnapshot).HasColumnType(JsonBType);
        builder.Property(x => x.ScanPoolSnapshot).HasColumnType(JsonBType);
        builder.Property(x => x.FailOverScanPoolSnapshot).HasColumnType(JsonBType);
        builder.Property(x => x.ScanInstancesSnapshot).HasColumnType(JsonBType);
        builder.Property(x => x.FailOverScanInstancesSnapshot).HasColumnType(JsonBType);
        // These two dates are nullable in the class but NOT NULL in the table, so CreatedAt and
        // LastUpdated must be filled before the snapshot is saved.
        builder.Property(x => x.CreatedAt).IsRequired();
        builder.Property(x => x.LastUpdated).IsRequired();
        builder.Property(x => x.TenantId);

        // Deleting a workflow sets WorkflowId to null here, which keeps the snapshot and its jsonb
        // copy of the workflow.
        builder.HasOne(x => x.Workflow).WithMany().HasForeignKey(x => x.WorkflowId).OnDelete(DeleteBehavior.SetNull);
        // ScanPool and FailOverScanPool are declared without an inverse navigation or an explicit
        // key, so EF Core's conventions decide their foreign keys.
        builder.HasOne(x => x.ScanPool);
        builder.HasOne(x => x.FailOverScanPool);
        // One-to-one with the statistics row through WorkflowStatisticsId; deleting that
        // statistics row deletes this snapshot too.
        builder.HasOne(x => x.WorkflowStatistics).WithOne(x => x.ScanWorkflowSnapshot).HasForeignKey<ScanWorkflowSnapshot>(x => x.WorkflowStatisticsId).OnDelete(DeleteBehavior.Cascade);
        builder.HasIndex(x => x.ScanId);
    }
}
