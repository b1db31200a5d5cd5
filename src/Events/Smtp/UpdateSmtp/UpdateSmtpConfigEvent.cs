/*
 * Request to update the SMTP configuration with the given id. The new values travel as
 * UpdateSmtpConfigDto, and both members are required and init-only.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Smtp.UpdateSmtp;

[SerializableAttribute]
[ExcludeFromCodeCoverageAttribute(Justification = "We do not have unit tests for Events")]
public sealed class UpdateSmtpConfigEvent : EventBusInternalMessage
{
    public required string      SmtpConfigId { get; init; }
    public required UpdateSmtpConfigDto SmtpConfig   { get; init; }
}
