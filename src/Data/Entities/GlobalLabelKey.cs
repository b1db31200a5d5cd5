/*
 * Defines a tenant-scoped label key, with a name, value type and optional allowed options, and
 * maps it to the label_keys table.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Entities;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class GlobalLabelKey : IAuditable
{
    public required string Id { get; set; }
    
    public required string Name { get; set; }
    
    public string? Description { get; set; }
    
    public required string ValueType { get; set; } 
    
    public List<string>? Options { get; set; }
    
    public string? TenantId { get; init; }
    public DateTime Created { get; set; } = DateTime.UtcNow;
    public DateTime Updated { get; set; } = DateTime.UtcNow;
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class GlobalLabelKeyEntityTypeConfiguration : IEntityTypeConfiguration<GlobalLabelKey>
{
    public void Configure(EntityTypeBuilder<GlobalLabelKey> builder)
    {
        builder.ToTable("label_keys");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.Name).IsRequired();
        builder.Property(x => x.Description);
        builder.Property(x => x.ValueType).IsRequired();
        // Options is stored as a single jsonb column, not a child table.
        builder.Property(x => x.Options).HasColumnType("jsonb");
        // CreatedAt and LastUpdated are nullable on the class but mapped as required columns, so
        // both need a value before saving.
        builder.Property(x => x.CreatedAt).IsRequired();
        builder.Property(x => x.LastUpdated).IsRequired();
        builder.Property(x => x.TenantId);
        
        // create the indexes
        builder.HasIndex(x => x.Name);
        // A Name may appear once per tenant; nulls are not marked non-distinct here, so under
        // PostgreSQL defaults rows with a null TenantId may share a Name.
        builder.HasIndex(x => new { x.TenantId, x.Name }).IsUnique();
    }
}
