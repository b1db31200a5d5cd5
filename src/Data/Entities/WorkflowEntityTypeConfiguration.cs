/*
 * Maps the Workflow entity to the workflows table through Entity Framework Core, marks the
 * required columns, stores the filter, blocked-file and remediation settings as PostgreSQL jsonb,
 * and adds lookup indexes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Entities;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class WorkflowEntityTypeConfiguration : IEntityTypeConfiguration<Workflow>
{
    public void Configure(EntityTypeBuilder<Workflow> builder)
    {
        builder.ToTable("workflows");

        builder.HasKey(x => x.Id);
        builder.Property(x => x.Name).IsRequired();
        builder.Property(x => x.Description).IsRequired();
        builder.Property(x => x.UserId).IsRequired();
        builder.Property(x => x.ScanConfigurationId).IsRequired();
        builder.Property(x => x.Deleted).IsRequired();
        // Of the four jsonb columns, only the discovery filter is left optional; the other three
        // must be present.
        builder.Property(x => x.FileDiscoveryFilterConfiguration).HasColumnType("jsonb");
        builder.Property(x => x.BlockedFileDefinition).HasColumnType("jsonb").IsRequired();
        builder.Property(x => x.FileRemediations).HasColumnType("jsonb").IsRequired();
        builder.Property(x => x.Remediations).HasColumnType("jsonb").IsRequired();
        builder.Property(x => x.CreatedAt).IsRequired();
        builder.Property(x => x.LastUpdated).IsRequired();
        builder.Property(x => x.TenantId);

        builder.HasIndex(x => x.Deleted);
        builder.HasIndex(x => x.ScanConfigurationId);
        // Composite index on tenant then name serves name lookups within a tenant; it is not
        // marked unique, so the schema allows duplicate names per tenant.
        builder.HasIndex(x => new
        {
            x.TenantId,
            x.Name
        });
    }
}
