/*
 * RPC reply for remediation pre-processing, built by two factories around
 * PreProcessRemediationActionResult.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.MdssRemediations;

public sealed class RemediationActionPreProcessRpcResponse : RpcResponse
{
    public required PreProcessRemediationActionResult PreProcessResult { get; set; }

    /// <summary>
    /// Summary and Details come from the exception, or stay null when it is null. The result type
    /// and the pre-process result are stored independently.
    /// </summary>
    public static RemediationActionPreProcessRpcResponse CreateRemediationResponse(Exception? exception, ResultType resultType, PreProcessRemediationResult preProcessResult)
    {
        return new RemediationActionPreProcessRpcResponse
        {
            Result = resultType,
            PreProcessResult = new(new RemediationError(exception), preProcessResult)
        };
    }

    /// <summary>
    /// Success reply with an empty error and Success at both levels.
    /// </summary>
    public static RemediationActionPreProcessRpcResponse CreateRemediationActionPreProcessRpcSuccessResponse()
        => new()
        {
            Result = ResultType.Success,
            PreProcessResult = new(new RemediationError(), PreProcessRemediationResult.Success)
        };
}
