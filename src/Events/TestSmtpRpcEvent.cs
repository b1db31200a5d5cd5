/*
 * Request to test an SMTP configuration against a recipient address.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

[Serializable]
public sealed class TestSmtpRpcEvent : EventBusInternalMessage
{
    public required Data.Entities.Smtp SmtpConfiguration { get; init; }
    public required string Recipient { get; init; }
}
