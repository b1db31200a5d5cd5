/*
 * User accounts with identity fields, role, password hash, salt and hash algorithm, login-delay
 * state and an optional SSO id. They are mapped to the users table, where user names and emails
 * are unique.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Entities;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class User : IAuditable
{
    public required string Id { get; init; }
    public required string FullName { get; init; }
    public required string UserName { get; init; }
    public required string Email { get; init; }
    public UserRole Role { get; init; }
    public PasswordHashAlgorithm PasswordHashAlgorithm { get; set; }
    public byte[]? PasswordHash { get; set; }
    public byte[]? PasswordSalt { get; set; }
    /// <summary>
    /// IncrementalLoginDelay starts at zero and FailedLoginDate at DateTime.MinValue; the table
    /// uses the same values as column defaults.
    /// </summary>
    public TimeSpan IncrementalLoginDelay { get; set; } = TimeSpan.Zero;
    public DateTime FailedLoginDate { get; set; } = DateTime.MinValue;
    public string? SsoUserId { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class UserEntityTypeConfiguration : IEntityTypeConfiguration<User>
{
    public void Configure(EntityTypeBuilder<User> builder)
    {
        builder.ToTable("users");
        builder.HasKey(x => x.Id);
        builder.Property(x => x.FullName).IsRequired();
        builder.Property(x => x.UserName).IsRequired();
        builder.Property(x => x.Email).IsRequired();
        // The hash and the salt are raw byte arrays kept in bytea columns.
        builder.Property(x => x.PasswordHash).HasColumnType("bytea");
        builder.Property(x => x.PasswordSalt).HasColumnType("bytea");
        // Enums are stored as their int values, so renumbering enum members changes what existing
        // rows mean.
        builder.Property(x => x.PasswordHashAlgorithm).HasConversion<int>();
        builder.Property(x => x.Role).IsRequired().HasConversion<int>();
        builder.Property(x => x.CreatedAt).IsRequired();
        builder.Property(x => x.LastUpdated).IsRequired();
        builder.Property(x => x.TenantId);

        // Unique indexes: inserting a second user with the same UserName or the same Email fails
        // in the database.
        builder.HasIndex(x => x.UserName).IsUnique();
        builder.HasIndex(x => x.Email).IsUnique();
        // Stored as a PostgreSQL interval column that is NOT NULL and defaults to zero.
        builder.Property(x => x.IncrementalLoginDelay).IsRequired().HasColumnType("interval").HasDefaultValue(TimeSpan.Zero);
        builder.Property(x => x.FailedLoginDate).IsRequired().HasDefaultValue(DateTime.MinValue);
    }
}
