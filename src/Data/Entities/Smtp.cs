/*
 * Stores mail-server settings for sending messages over SMTP, mapped to the mddso_smtp table.
 * These cover host and port, sender identity, optional credentials, the secure socket mode,
 * certificate-warning handling and an enabled flag.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Entities;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public class Smtp : IAuditable
{
    public required string Id { get; init; }
    public required string Host { get; set; }
    /// <summary>
    /// Port is a non-nullable int, so an unset value is 0 rather than missing.
    /// </summary>
    public int Port { get; set; } 
    public required string SenderAddress { get; set; }
    public required string SenderName { get; set; }
    public string? Domain { get; set; }
    public string? BaseUrl { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
    public SecureSocketOption SecureSocketOption { get; set; } 
    public bool IgnoreCertWarnings { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
public sealed class SmtpEntityTypeConfiguration : IEntityTypeConfiguration<Smtp>
{
    public void Configure(EntityTypeBuilder<Smtp> b)
    {
        b.ToTable("mddso_smtp");
        b.HasKey(x => x.Id);

        // Host, Port, both sender fields, SecureSocketOption, the two flags and both audit dates
        // are NOT NULL. Domain, BaseUrl, UserName, Password and TenantId may be null.
        b.Property(x => x.Host).IsRequired();
        b.Property(x => x.Port).IsRequired();

        b.Property(x => x.SenderAddress).IsRequired();
        b.Property(x => x.SenderName).IsRequired();
        b.Property(x => x.Domain);
        b.Property(x => x.BaseUrl);
        
        b.Property(u => u.UserName);
        b.Property(u => u.Password);

        b.Property(x => x.SecureSocketOption).IsRequired();
        b.Property(x => x.IgnoreCertWarnings).IsRequired();
        b.Property(x => x.IsEnabled).IsRequired();
        // CreatedAt and LastUpdated are nullable in the class, so they must be set before saving
        // or the insert fails.
        b.Property(x => x.CreatedAt).IsRequired();
        b.Property(x => x.LastUpdated).IsRequired();
        b.Property(x => x.TenantId);
    }
}
