/*
 * Holds one authentication token for a user: its type, token string, expiry and optional tenant.
 * The required members must be given when the object is created. CreatedAt and LastUpdated keep
 * public setters, unlike the init-only members, so they can be stamped after construction.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// Authentication tokens data model which is the representation of the domain object
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class AuthToken : IAuditable
{
    public required string Id { get; init; }
    public required string UserId { get; init; }
    public required AuthTokenType TokenType { get; init; }
    public required string TokenString { get; init; }
    public required DateTime Expires { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
}
