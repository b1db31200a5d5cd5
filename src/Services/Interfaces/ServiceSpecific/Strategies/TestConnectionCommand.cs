/*
 * Defines the MediatR request and response for a connection test. The request carries credentials
 * and a storage description, and the response is a plain RpcResponse.
 * TestConnectionCommandErrorResponse builds an error response carrying the given message.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

public static class TestConnectionCommandError
{
    public static TestConnectionCommandResponse TestConnectionCommandErrorResponse(string responseMessage)
    {
        return new TestConnectionCommandResponse
        {
            Result = RpcResponse.ResultType.Error,
            ResponseMessage = responseMessage
        };
    }
}

public class TestConnectionCommandRequest : IRequest<TestConnectionCommandResponse>
{
    public required CredentialsMessage Credentials { get; init; }
    /// <summary>
    /// Unlike Credentials, this property is not required at creation and stays null unless set.
    /// </summary>
    public NewStorage Service { get; init; } = null!;
}

public class TestConnectionCommandResponse : RpcResponse;
