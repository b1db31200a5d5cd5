/*
 * Teams entity holding a name, an API key, a webhook URL and a product address. It is mapped to
 * the teams table together with the audit dates and the TenantId it takes from its base type.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Repositories.Generics;
using jalridex.mdcs.common;

namespace Mddso.Common.Data.Entities;

public sealed class Teams : BaseObject, IAuditable
{
    /// <summary>
    /// Empty strings keep the init-only text properties non-null when an initializer leaves them
    /// out.
    /// </summary>
    public Teams()
    {
        Name = string.Empty;
        ApiKey = string.Empty;
        WebhookUrl = string.Empty;
        ProductAddress = string.Empty;
    }

    public string Name { get; init; }
    public string ApiKey { get; init; }
    public string WebhookUrl { get; init; }
    public string ProductAddress { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }

    public override bool ApplySearch(string search)
    {
        return true;
    }

    /// <summary>
    /// Identity is WebhookUrl plus ApiKey only. Two Teams with a different Id or Name but the same
    /// URL and key compare equal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is not Teams other)
        {
            return false;
        }

        return WebhookUrl == other.WebhookUrl && ApiKey == other.ApiKey;
    }

    /// <summary>
    /// Hashes the same two fields Equals compares, so equal objects fall into the same bucket of a
    /// HashSet or Dictionary.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(WebhookUrl, ApiKey);
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class TeamsEntityTypeConfiguration : IEntityTypeConfiguration<Teams>
{
    public void Configure(EntityTypeBuilder<Teams> builder)
    {
        builder.ToTable("teams");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.Id);
        builder.Property(x => x.Name);
        builder.Property(x => x.ApiKey);
        builder.Property(x => x.WebhookUrl);
        builder.Property(x => x.ProductAddress);
        builder.Property(x => x.CreatedAt).IsRequired();
        builder.Property(x => x.LastUpdated).IsRequired();
        builder.Property(x => x.TenantId);
    }
}
