/*
 * Maps WorkflowStatistics to the scan_workflow_snapshots_statistics table through Entity Framework
 * Core. Each statistics group is stored as a PostgreSQL jsonb document rather than as separate
 * columns. Both audit timestamps are required, and a one-to-one link to the snapshot is declared,
 * with an index on the snapshot id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Entities;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class WorkflowStatisticsSqlEntityTypeConfiguration : IEntityTypeConfiguration<WorkflowStatistics>
{
    /// <summary>
    /// Column type shared by all eleven statistics properties below.
    /// </summary>
    private readonly string JsonBType = "jsonb";

    public void Configure(EntityTypeBuilder<WorkflowStatistics> builder)
    {
        builder.ToTable("scan_workflow_snapshots_statistics");
        builder.HasKey(ss => ss.Id);

        builder.Property(ss => ss.ScanWorkflowSnapshotId)
            .IsRequired();

        builder.Property(ss => ss.TaggingStatistics)
            .HasColumnType(JsonBType);

        builder.Property(ss => ss.KeepAllowedStatistics)
            .HasColumnType(JsonBType);
        builder.Property(ss => ss.KeepBlockedStatistics)
            .HasColumnType(JsonBType);
        builder.Property(ss => ss.KeepSanitizedStatistics)
            .HasColumnType(JsonBType);

        builder.Property(ss => ss.MovedAllowedStatistics)
            .HasColumnType(JsonBType);
        builder.Property(ss => ss.MovedSanitizedStatistics)
            .HasColumnType(JsonBType);
        builder.Property(ss => ss.MovedBlockedStatistics)
            .HasColumnType(JsonBType);

        builder.Property(ss => ss.CopyAllowedStatistics)
            .HasColumnType(JsonBType);
        builder.Property(ss => ss.CopyBlockedStatistics)
           .HasColumnType(JsonBType);

        builder.Property(ss => ss.DeleteAllowedStatistics)
            .HasColumnType(JsonBType);
        builder.Property(ss => ss.DeleteBlockedStatistics)
           .HasColumnType(JsonBType);

        builder.Property(ss => ss.LastCalculatedStatisticsTime);
        // Although nullable on the entity, both audit timestamps map to non-nullable columns, so a
        // row cannot be saved with either one unset.
        builder.Property(ss => ss.CreatedAt)
            .IsRequired();
        builder.Property(ss => ss.LastUpdated)
            .IsRequired();
        builder.Property(ss => ss.TenantId);

        // The foreign key lives on the snapshot table as WorkflowStatisticsId, which makes the
        // snapshot the dependent side; ScanWorkflowSnapshotId here is a plain indexed column.
        builder
            .HasOne(ss => ss.ScanWorkflowSnapshot)
            .WithOne(sws => sws.WorkflowStatistics)
            .HasForeignKey<ScanWorkflowSnapshot>(sws => sws.WorkflowStatisticsId);

        builder.HasIndex(x => x.ScanWorkflowSnapshotId);
    }
}
