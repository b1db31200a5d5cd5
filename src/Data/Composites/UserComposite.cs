/*
 * Immutable record holding a user's identity, role, login-delay fields and password hash data.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Composites;

/// <summary>
/// Record equality compares the byte-array fields by reference, not by contents.
/// </summary>
public sealed record UserComposite(
    string Id,
    string FullName,
    string UserName,
    string Email,
    UserRole Role,
    string SsoUserId,
    bool ShowTutorial,
    TimeSpan IncrementalLoginDelay,
    DateTime FailedLoginDate,
    byte[] PasswordHash,
    byte[] PasswordSalt,
    PasswordHashAlgorithm PasswordHashAlgorithm
);
