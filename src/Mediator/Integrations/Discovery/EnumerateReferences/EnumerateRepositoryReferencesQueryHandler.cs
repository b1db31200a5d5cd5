/*
 * Looks up the references of a repository for a protocol-specific event and wraps the strategy's
 * answer in a handler response. Credentials are deserialized from the event's storage credentials
 * for its protocol. A strategy resolved for the same protocol then enumerates references using the
 * whole request and those credentials. Bad credentials yield Failure and a null strategy result
 * yields Error, and both carry an empty reference list.
 */
using MediatR;
using Mddso.Common.Mappers;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.StrategyResolvers;

namespace Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences;

/// <summary>
/// Wraps the incoming enumeration event; the handler reads its protocol type and storage
/// credentials.
/// </summary>
public sealed class EnumerateRepositoryReferencesQueryRequest : IRequest<EnumerateRepositoryReferencesQueryResponse>
{
    public required Events.EnumerateRepositoryReferencesEvent EnumerateRepositoryReferencesEvent { get; set; }
}

/// <summary>
/// DefaultReference may be null. TotalReferences stays 0 on the handler's own failure paths, where
/// References is an empty list.
/// </summary>
public class EnumerateRepositoryReferencesQueryResponse : jalridex.mdcs.common.HandlerResponse
{
    public string? DefaultReference { get; init; }
    public IEnumerable<string>? References { get; init; }
    public uint TotalReferences { get; init; }
}

public sealed class EnumerateRepositoryReferencesQueryHandler : IRequestHandler<EnumerateRepositoryReferencesQueryRequest, EnumerateRepositoryReferencesQueryResponse>
{
    private readonly ICredentialsDeserializer _credentialsDeserializer;
    private readonly IEnumerateReferencesStrategyResolver _strategyResolver;

    public EnumerateRepositoryReferencesQueryHandler(
        ICredentialsDeserializer credentialsDeserializer,
        IEnumerateReferencesStrategyResolver strategyResolver)
    {
        _credentialsDeserializer = credentialsDeserializer;
        _strategyResolver = strategyResolver;
    }

    public async Task<EnumerateRepositoryReferencesQueryResponse> Handle(EnumerateRepositoryReferencesQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The same protocol type picks both the credential format and the strategy.
        var repoEvent = request.EnumerateRepositoryReferencesEvent;
        // Credentials that cannot be parsed for the protocol end the query before any strategy runs.
        if (!_credentialsDeserializer.TryDeserializeCredentials(repoEvent.StorageCredentials.ToJsonString()!,
                repoEvent.ProtocolType, out var credentials) || credentials is null)
        {
            return new EnumerateRepositoryReferencesQueryResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Failure,
                ResponseMessage = "Failed to deserialize credentials",
                References = []
            };
        }

        var strategy = _strategyResolver.ResolveEnumerateReferencesStrategy(request.EnumerateRepositoryReferencesEvent.ProtocolType);

        var result = await strategy.EnumerateReferences(request, credentials, cancellationToken);

        // The strategy's result type is mapped to the handler result type. A null response message
        // gets the success text even when the mapped result is not a success.
        return result is not null
            ? new EnumerateRepositoryReferencesQueryResponse
            {
                Result = result.Result.ToMdssHandlerResultType(),
                References = result.References,
                DefaultReference = result.DefaultReference,
                TotalReferences = result.TotalReferences,
                ResponseMessage = result.ResponseMessage ?? "Repository references enumerated successfully"
            }
            : new EnumerateRepositoryReferencesQueryResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to enumerate repository references",
                References = []
            };
    }
}
