/*
 * Holds the per-scan result counts (files, vulnerabilities by severity, packages, licenses and
 * risk) and maps them to the scan_statistics table. The configuration ties each row one-to-one to
 * a scan by reusing the scan's key as its own Id. It stores the license lists and the risk
 * breakdown as jsonb. It uses the inherited RowVersion for optimistic concurrency.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Projections;
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using Mddso.Common.Data.Repositories.Generics;
using System.Linq.Expressions;

namespace Mddso.Common.Data.Entities;
public class ScanStatistics : ConcurrentBaseObject
{
    public int TotalFiles { get; set; }
    public int InfectedFiles { get; set; }
    public int FilesWithSecrets { get; set; }
    public int TotalVulnerabilities { get; set; }
    public int Critical { get; set; }
    public int High { get; set; }
    public int Medium { get; set; }
    public int Low { get; set; }
    public int Unknown { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime StopTime { get; set; }
    public TimeSpan Duration { get; set; }
    public string[] AppliedRemediations { get; set; } = [];
    /// <summary>
    /// Zeroed instance: both times are DateTime.MinValue, Duration is zero, the lists are empty and
    /// RiskBreakdown is null. It is one static object shared by every reader.
    /// </summary>
    public static readonly ScanStatistics Default = new ()
    {
        Unknown = 0,
        Low = 0,
        Medium = 0,
        High = 0,
        Critical = 0,
        TotalVulnerabilities = 0,
        InfectedFiles = 0,
        FilesWithSecrets = 0,
        TotalFiles = 0,
        StartTime = DateTime.MinValue,
        StopTime = DateTime.MinValue,
        Duration = TimeSpan.Zero,
        AppliedRemediations = Array.Empty<string>(),
        TotalPackages = 0,
        PackagesWithVulnerabilities = 0,
        AllowedLicenses = new(),
        BlockedLicenses = new(),
        RiskScore = 0,
        RiskBreakdown = null
    };
    public int? TotalPackages { get; set; }
    public int? PackagesWithVulnerabilities { get; set; }
    public List<LicenseInfo> AllowedLicenses { get; set; }
    public List<LicenseInfo> BlockedLicenses { get; set; }
    public int RiskScore { get; set; }
    public RiskBreakdown? RiskBreakdown { get; set; }

    /// <summary>
    /// Every statistics row matches any search text, so search filtering never excludes one.
    /// </summary>
    public override bool ApplySearch(string search)
    {
        return true;
    }

    public ScanCompositeProjectionSql Scan { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class ScanStatisticsConfiguration : IEntityTypeConfiguration<ScanStatistics>
{
    private const string JsonBinaryType = "jsonb";

    public void Configure(EntityTypeBuilder<ScanStatistics> builder)
    {
        builder.ToTable("scan_statistics");
        builder.HasKey(x => x.Id);
        // One-to-one with the scan, where the foreign key is this entity's own Id. A statistics
        // row therefore must carry the same Id as the scan it belongs to.
        builder.HasOne(s => s.Scan)
            .WithOne(s => s.ScanStatistics)
            .HasForeignKey<ScanStatistics>(s => s.Id);
        builder.Property(s => s.AllowedLicenses).HasColumnType(JsonBinaryType);
        builder.Property(s => s.BlockedLicenses).HasColumnType(JsonBinaryType);
        // Database default of 0 for rows inserted without a RiskScore value.
        builder.Property(s => s.RiskScore).HasDefaultValue(0);
        builder.Property(s => s.RiskBreakdown).HasColumnType(JsonBinaryType);
        // RowVersion becomes a concurrency token. An update whose row version no longer matches
        // the stored one fails instead of overwriting another writer's change.
        builder.Property(e => e.RowVersion).IsRowVersion();
    }
}
