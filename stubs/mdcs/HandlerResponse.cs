// Stand-in for the maker's mdcs.common package: the base of MediatR handler responses, an outcome with an optional message and key.
namespace jalridex.mdcs.common;

public class HandlerResponse
{
    public enum ResultType
    {
        Success,
        Failure,
        Error
    }

    public ResultType Result { get; set; }
    public string? ResponseMessage { get; init; }
    public string? ResponseKey { get; init; }
}
