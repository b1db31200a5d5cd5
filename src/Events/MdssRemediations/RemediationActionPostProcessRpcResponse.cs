/*
 * RPC reply for remediation post-processing, wrapping a nested result made of an error record plus
 * Success, Error or Cancelled.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public sealed class RemediationActionPostProcessRpcResponse : RpcResponse
{
    public required PostProcessRemediationActionResult PostProcessResult { get; set; }

    /// <summary>
    /// An exception fills the error's Summary and Details, and a null one leaves both null. Nothing
    /// ties resultType to postProcessResult, so callers choose both.
    /// </summary>
    public static RemediationActionPostProcessRpcResponse CreateRemediationResponse(Exception? exception, ResultType resultType, PostProcessRemediationResult postProcessResult)
    {
        return new RemediationActionPostProcessRpcResponse
        {
            Result = resultType,
            PostProcessResult = new(new RemediationError(exception), postProcessResult)
        };
    }

    /// <summary>
    /// Success reply with an empty error record and both result values set to Success.
    /// </summary>
    public static RemediationActionPostProcessRpcResponse CreateRemediationActionPostProcessRpcSuccessResponse()
    => new()
    {
        Result = ResultType.Success,
        PostProcessResult = new(new RemediationError(), PostProcessRemediationResult.Success)
    };

    public sealed class PostProcessRemediationActionResult(RemediationError remediationError, PostProcessRemediationResult result)
    {
        public RemediationError RemediationError { get; set; } = remediationError;
        public PostProcessRemediationResult Result { get; set; } = result;
    }

    public enum PostProcessRemediationResult
    {
        Success,
        Error,
        Cancelled,
    }
}
