/*
 * Bus message reporting, by required user id, that a password reset finished.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ResetPassword;

[SerializableAttribute]
public sealed class ResetPasswordCompletedEvent : EventBusInternalMessage
{
    public required string UserId { get; init; }
}
