// Stand-in for the maker's eventbus.common package: the base of every RPC reply on the bus.
namespace jalridex.mdss.eventbus.common;

public class RpcResponse
{
    public enum ResultType
    {
        Success = 0,
        Failure = 1,
        Error = 2,
        Ok = Success
    }

    public ResultType Result { get; set; }
    public string? ResponseMessage { get; set; }
    public string? ResponseKey { get; set; }
}
