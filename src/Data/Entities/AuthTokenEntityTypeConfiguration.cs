/*
 * Maps the AuthToken entity to the tokens table for Entity Framework Core, marks its columns as
 * required and adds indexes for lookups by user, expiry and token string.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

#pragma warning disable IDE0130
namespace Mddso.Common.Data.Entities;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
public sealed class AuthTokenEntityTypeConfiguration : IEntityTypeConfiguration<AuthToken>
{
    public void Configure(EntityTypeBuilder<AuthToken> builder)
    {
        builder.ToTable("tokens");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.UserId).IsRequired();
        builder.Property(x => x.TokenType).IsRequired();
        builder.Property(x => x.TokenString).IsRequired();
        builder.Property(x => x.Expires).IsRequired();
        builder.Property(x => x.CreatedAt).IsRequired();
        builder.Property(x => x.LastUpdated).IsRequired();
        // TenantId has no IsRequired call, so its nullability follows the property type.
        builder.Property(x => x.TenantId);
        // create the indexes
        builder.HasIndex(x => x.UserId);
        builder.HasIndex(x => x.Expires);
        // No two rows may share a TokenString, across all tenants; the (TokenString, TenantId)
        // index below is not unique.
        builder.HasIndex(x => x.TokenString).IsUnique();
        builder.HasIndex(x => new { x.UserId, x.Expires });
        builder.HasIndex(x => new { x.TokenString, x.TenantId });
    }
}
