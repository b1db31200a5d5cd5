/*
 * Maps each outcome case by case in both directions, so a handler's result can cross an RPC reply
 * and come back unchanged.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Mappers;

/// <summary>
/// Carries an outcome between a handler's response and an RPC reply; both name the same three outcomes.
/// </summary>
public static class ResultTypeMapper
{
    /// <summary>
    /// A value outside the three named cases, such as a cast integer, throws
    /// ArgumentOutOfRangeException instead of mapping to a default.
    /// </summary>
    public static RpcResponse.ResultType ToRpcResponseResultType(this HandlerResponse.ResultType resultType) => resultType switch
    {
        HandlerResponse.ResultType.Success => RpcResponse.ResultType.Success,
        HandlerResponse.ResultType.Failure => RpcResponse.ResultType.Failure,
        HandlerResponse.ResultType.Error => RpcResponse.ResultType.Error,
        _ => throw new ArgumentOutOfRangeException(nameof(resultType), resultType, null)
    };

    /// <summary>
    /// The inverse of ToRpcResponseResultType: Failure mapped there and back gives Failure again.
    /// </summary>
    public static HandlerResponse.ResultType ToMdssHandlerResultType(this RpcResponse.ResultType resultType) => resultType switch
    {
        RpcResponse.ResultType.Success => HandlerResponse.ResultType.Success,
        RpcResponse.ResultType.Failure => HandlerResponse.ResultType.Failure,
        RpcResponse.ResultType.Error => HandlerResponse.ResultType.Error,
        _ => throw new ArgumentOutOfRangeException(nameof(resultType), resultType, null)
    };
}
