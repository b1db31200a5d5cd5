/*
 * Defines a scan instance, which holds a URL, an optional API key, a timeout and a type and
 * belongs to one scan pool, and maps it to the scan_instances table. The pool link is a required
 * foreign key on ScanPoolId, and the same relationship is also described from the ScanPool
 * mapping.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Entities
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
    public class ScanInstance : IAuditable
    {
        public required string Id { get; init; }

        public required string ScanPoolId { get; init; }
        public ScanPool ScanPool { get; init; } = null!;

        public required string Url { get; init; }

        public string? ApiKey { get; init; }

        public required TimeSpan Timeout { get; init; }

        public required ScanInstanceTypeDto ScanInstanceType { get; init; }

        public DateTime? CreatedAt { get; set; }
        public DateTime? LastUpdated { get; set; }
        public string? TenantId { get; init; }
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
    internal class ScanInstanceEntityTypeConfiguration : IEntityTypeConfiguration<ScanInstance>
    {
        public void Configure(EntityTypeBuilder<ScanInstance> builder)
        {
            //Configure table
            builder.ToTable("scan_instances");


            //Primary Key
            builder.HasKey(x => x.Id);

            builder.Property(x => x.Id).IsRequired();
            builder.Property(x => x.ScanPoolId).IsRequired();
            builder.Property(x => x.Url).IsRequired();
            builder.Property(x => x.ApiKey);
            // The TimeSpan is stored as a PostgreSQL interval column, so timeouts are kept as
            // durations in the database.
            builder.Property(x => x.Timeout)
                .HasColumnType("interval")
                .IsRequired();
            builder.Property(x => x.ScanInstanceType).IsRequired();

            builder.Property(x => x.CreatedAt).IsRequired();
            builder.Property(x => x.LastUpdated).IsRequired();
            builder.Property(x => x.TenantId);

            // No delete behavior is set. Because ScanPoolId is a required foreign key, EF Core's
            // convention for required relationships applies, which is cascade delete.
            builder.HasOne(x => x.ScanPool)
                .WithMany(x => x.ScanInstances)
                .HasForeignKey(x => x.ScanPoolId);
        }
    }
}
