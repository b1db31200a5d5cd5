/*
 * RPC reply that returns an SmtpConfigDto, a different type from the SmtpConfigCompleteDto in the
 * get reply.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Smtp.UpdateSmtp;

[SerializableAttribute]
[ExcludeFromCodeCoverageAttribute(Justification = "We do not have unit tests for Responses")]
public sealed class UpdateSmtpConfigRpcResponse : RpcResponse
{
    public SmtpConfigDto SmtpConfig { get; init; }
}
