/*
 * Defines a scan pool with a name, a type, a default flag and its scan instances, and maps it to
 * the scan_pools table. The instance collection is the other end of the relationship whose
 * ScanPoolId foreign key is declared in the scan instance mapping.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Entities
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
    public class ScanPool : IAuditable
    {
        public required string Id { get; init; }
        public required string Name { get; set; }

        public required ScanInstanceTypeDto ScanPoolType { get; init; }
        public required bool IsDefault { get; init; }

        public DateTime? CreatedAt { get; set; }
        public DateTime? LastUpdated { get; set; }
        public string? TenantId { get; init; }

        /// <summary>
        /// The collection starts empty so instances can be added to a new pool, and EF Core fills
        /// it only when it is loaded. It is init-only, so the collection object itself cannot be
        /// replaced later.
        /// </summary>
        public ICollection<ScanInstance> ScanInstances { get; init; } = [];
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
    internal class ScanPoolEntityTypeConfiguration : IEntityTypeConfiguration<ScanPool>
    {
        public void Configure(EntityTypeBuilder<ScanPool> builder)
        {
            //Configure table
            builder.ToTable("scan_pools");


            //Primary Key
            builder.HasKey(x => x.Id);

            builder.Property(x => x.Id).IsRequired();
            builder.Property(x => x.Name).IsRequired();
            builder.Property(x => x.ScanPoolType).IsRequired();
            builder.Property(x => x.IsDefault).IsRequired();

            builder.Property(x => x.CreatedAt).IsRequired();
            builder.Property(x => x.LastUpdated).IsRequired();
            builder.Property(x => x.TenantId);

            builder.HasMany(x => x.ScanInstances).WithOne(x => x.ScanPool);
        }
    }
}
