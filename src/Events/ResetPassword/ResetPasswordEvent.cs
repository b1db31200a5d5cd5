using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ResetPassword;

/// <summary>
///     Event data reqired to reset user password
/// </summary>
[Serializable]
public sealed class ResetPasswordEvent : EventBusInternalMessage
{
    /// <summary>
    /// Required alongside the user id so the reset carries both values.
    /// </summary>
    public required string SecureToken { get; set; }
    public required string UserId { get; set; }
}
