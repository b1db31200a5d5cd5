/*
 * Maps the Package entity to the packages table for Entity Framework Core when the model is built.
 * Scalar properties become ordinary columns, and the seven properties from Latest to Labels are
 * each stored as a PostgreSQL jsonb value. Two non-unique indexes support lookups, and a row
 * version gives the table optimistic concurrency.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Data.Entities
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
    internal sealed class PackageEntityTypeConfiguration : IEntityTypeConfiguration<Package>
    {
        private const string JsonBinaryType = "jsonb";

        public void Configure(EntityTypeBuilder<Package> builder)
        {
            //Configure table
            builder.ToTable("packages");

            //Primary Key
            builder.HasKey(x => x.Id);

            builder.Property(x => x.Id).IsRequired();

            //Configure Properties
            builder.Property(x => x.Name).IsRequired();
            builder.Property(x => x.Version).IsRequired();
            builder.Property(x => x.Ecosystem).IsRequired();
            builder.Property(x => x.Archive);
            builder.Property(x => x.Executable);
            builder.Property(x => x.Uid).IsRequired();

            builder.Property(x => x.PackageType);
            builder.Property(x => x.UpToDate);
            builder.Property(x => x.Group);
            builder.Property(x => x.Url);
            builder.Property(x => x.UpdateFrequency);
            builder.Property(x => x.Structured);
            builder.Property(x => x.Description);
            builder.Property(x => x.SupplierName);
            builder.Property(x => x.ReleaseDate);

            // Each of these values is serialized into a single jsonb column rather than being
            // split into separate columns or related tables.
            builder.Property(x => x.Latest).HasColumnType(JsonBinaryType);
            builder.Property(x => x.Licenses).HasColumnType(JsonBinaryType);
            builder.Property(x => x.Repositories).HasColumnType(JsonBinaryType);
            builder.Property(x => x.Hashes).HasColumnType(JsonBinaryType);
            builder.Property(x => x.Vulnerabilities).HasColumnType(JsonBinaryType);
            builder.Property(x => x.Dependencies).HasColumnType(JsonBinaryType);
            builder.Property(x => x.Labels).HasColumnType(JsonBinaryType);

            // Timestamps
            builder.Property(x => x.CreatedAt).IsRequired();
            builder.Property(x => x.LastUpdated).IsRequired();
            builder.Property(x => x.TenantId);

            // Indexes
            builder.HasIndex(x => new { x.Name, x.Version });
            builder.HasIndex(x => x.Uid);

            // RowVersion becomes a concurrency token. An update or delete that carries a stale
            // value matches no row, and EF Core then throws DbUpdateConcurrencyException.
            builder.Property(s => s.RowVersion).IsRowVersion();
        }

    }
}
