using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// User table
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class UserExt : IAuditable
{
    /// <summary>
    /// User`s unique identifier
    /// </summary>
    public required string UserId { get; init; }
    
    /// <summary>
    /// Show the tutorial to the user
    /// </summary>
    public bool ShowTutorial { get; set; } = true;
    
    /// <summary>
    /// Date when the user was created
    /// </summary>
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// Date when the user was updated
    /// </summary>
    public DateTime? LastUpdated { get; set; }
    
    /// <summary>
    /// Tenant unique identifier
    /// </summary>
    public string? TenantId { get; init; }
}

/// <summary>
/// Maps UserExt to its own table, sharing the primary key with User so each user has at most one
/// extension row.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class UserExtEntityTypeConfiguration : IEntityTypeConfiguration<UserExt>
{
    public void Configure(EntityTypeBuilder<UserExt> builder)
    {
        builder.ToTable("users_ext");

        builder.HasKey(x => x.UserId);
        
        builder.Property(x => x.ShowTutorial)
            .IsRequired();
            
        // Nullable in C# but required in the schema, so a null timestamp is rejected by the
        // database on save.
        builder.Property(x => x.CreatedAt)
            .IsRequired();

        builder.Property(x => x.LastUpdated)
            .IsRequired();

        builder.Property(x => x.TenantId);

        // One-to-one with no navigation properties; deleting a User also deletes its users_ext
        // row.
        builder.HasOne<User>()
            .WithOne()
            .HasForeignKey<UserExt>(x => x.UserId)
            .OnDelete(DeleteBehavior.Cascade);

        // UserId alone is already unique as the key, so this index mainly speeds lookups filtered
        // by tenant.
        builder.HasIndex(x => new { x.TenantId, x.UserId }).IsUnique();
    }
}
