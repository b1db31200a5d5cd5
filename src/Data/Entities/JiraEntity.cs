/*
 * Stores a named connection record per tenant, with credentials and addresses, and maps it to the
 * jira table. Equality compares only Username, ApiKey and BaseAddress.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Entities;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class Jira : IAuditable
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string ApiKey { get; init; }
    
    public required string BaseAddress { get; init; }
    public required string ProductAddress { get; init; }
    public required string Username { get; init; }
    public string? TenantId { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    
    /// <summary>
    /// Two entries with the same Username, ApiKey and BaseAddress are equal even if Id, Name or
    /// TenantId differ, so sets and dictionaries treat them as one connection.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is not Jira other) return false;

        return Username == other.Username &&
               ApiKey == other.ApiKey &&
               BaseAddress == other.BaseAddress;
    }

    public override int GetHashCode()
    {
        // Hashes the same three fields Equals compares, so equal objects get equal hashes.
        return HashCode.Combine(Username, ApiKey, BaseAddress);
    }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class JiraEntityTypeConfiguration : IEntityTypeConfiguration<Jira>
{
    public void Configure(EntityTypeBuilder<Jira> builder)
    {
        builder.ToTable("jira");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.Id);
        builder.Property(x => x.Name).IsRequired();
        builder.Property(x => x.ApiKey);
        builder.Property(x => x.BaseAddress);
        builder.Property(x => x.ProductAddress);
        builder.Property(x => x.Username);
        builder.Property(x => x.CreatedAt).IsRequired();
        builder.Property(x => x.LastUpdated).IsRequired();
        builder.Property(x => x.TenantId);
        
        // create the indexes
        builder.HasIndex(x => x.Name);
        // AreNullsDistinct(false) makes null TenantIds collide: two rows named "Main" with no
        // tenant violate the index, while "Main" under tenants A and B is allowed.
        builder.HasIndex(x => new { x.Name, x.TenantId }).IsUnique().AreNullsDistinct(false);
    }
}
