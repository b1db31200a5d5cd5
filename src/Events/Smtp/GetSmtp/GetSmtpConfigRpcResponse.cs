/*
 * RPC reply that carries the SMTP configuration as an SmtpConfigCompleteDto; the property is
 * init-only and null unless set.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Smtp.GetSmtp;

[SerializableAttribute]
[ExcludeFromCodeCoverageAttribute(Justification =
    "We do not have unit tests for Responses")]
public sealed class GetSmtpConfigRpcResponse : RpcResponse
{
    public SmtpConfigCompleteDto SmtpConfig { get; init; }
}
