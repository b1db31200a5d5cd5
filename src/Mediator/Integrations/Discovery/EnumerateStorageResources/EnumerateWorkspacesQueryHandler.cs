/*
 * Handles a MediatR query that lists the workspaces reachable with a storage's credentials. The
 * handler picks an enumeration strategy from the event's protocol type. It then turns the event's
 * credentials into a typed credentials object for that protocol and hands them to the strategy.
 * The strategy's RPC-style result is translated into the handler result type, so callers see
 * either Success with workspaces or Failure with the strategy's key and message.
 */
using MediatR;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.StrategyResolvers;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Mediator.Integrations.Discovery.EnumerateStorageResources
{
    public sealed class EnumerateWorkspacesQueryRequest : IRequest<EnumerateWorkspacesQueryResponse>
    {
        public required Events.EnumerateStorageResourcesEvent EnumerateStorageResourcesEvent { get; init; }
    }

    public sealed class EnumerateWorkspacesQueryResponse : HandlerResponse
    {
        public IEnumerable<string>? Workspaces { get; init; }
    }

    public class EnumerateWorkspacesQueryHandler(IEnumerateWorkspaceStrategyResolver strategyResolver, ICredentialsDeserializer credentialDeserializer) : IRequestHandler<EnumerateWorkspacesQueryRequest, EnumerateWorkspacesQueryResponse>
    {
        public async Task<EnumerateWorkspacesQueryResponse> Handle(EnumerateWorkspacesQueryRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var strategy = strategyResolver.ResolveEnumerateWorkspaceStrategy(
            protocolType: request.EnumerateStorageResourcesEvent.ProtocolType);
            

            // A false return and a true return with null credentials give the same Failure
            // response, and the strategy is not called.
            if(!credentialDeserializer.TryDeserializeCredentials(request.EnumerateStorageResourcesEvent.StorageCredentials.ToString(), request.EnumerateStorageResourcesEvent.ProtocolType, out var credentials) || credentials == null)
            {
                return new EnumerateWorkspacesQueryResponse
                {
                    Result = HandlerResponse.ResultType.Failure,
                    ResponseMessage = "Failed to deserialize credentials"
                };
            }
            
            var result = await strategy.EnumerateWorkspaces(credentialMessage: credentials);

            // Only a Success result carries Workspaces. On any other result the workspaces stay
            // null, and the strategy's ResponseKey and ResponseMessage are passed through.
            return result.Result == RpcResponse.ResultType.Success ? new()
            {
                Result = HandlerResponse.ResultType.Success,
                Workspaces = result.Resources
            } : new()
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage
            };
        }
    }
}
