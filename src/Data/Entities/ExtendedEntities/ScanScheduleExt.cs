using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// Scheduled scan extension table, one row per scheduled scan.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class ScanScheduleExt : IAuditable
{
    public required string ScanScheduleId { get; init; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string? TenantId { get; init; }
}

/// <summary>
/// Shares the primary key with ScanSchedule, as UserExt does with User; deleting the schedule deletes
/// its extension row.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class ScheduledScanExtEntityTypeConfiguration : IEntityTypeConfiguration<ScanScheduleExt>
{
    public void Configure(EntityTypeBuilder<ScanScheduleExt> builder)
    {
        builder.ToTable("scheduled_scans_ext");

        builder.HasKey(x => x.ScanScheduleId);

        builder.Property(x => x.CreatedAt)
            .IsRequired();

        builder.Property(x => x.LastUpdated)
            .IsRequired();

        builder.Property(x => x.TenantId);

        builder.HasOne<ScanSchedule>()
            .WithOne()
            .HasForeignKey<ScanScheduleExt>(x => x.ScanScheduleId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
