/*
 * Parameterless request for the SMTP configuration; it adds no fields beyond
 * EventBusInternalMessage.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Smtp.GetSmtp;

[SerializableAttribute]
[ExcludeFromCodeCoverageAttribute(Justification = "We do not have unit tests for Events")]
public sealed class GetSmtpConfigEvent : EventBusInternalMessage
{
    public GetSmtpConfigEvent() { }
}
