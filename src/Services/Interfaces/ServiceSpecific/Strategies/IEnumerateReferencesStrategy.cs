/*
 * Contract for listing a repository's references under one protocol: given the query request,
 * credentials and a cancellation token, it asynchronously returns an
 * EnumerateRepositoryReferenceResponse.
 */
using Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences;
using Mddso.Common.RpcResponses;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

public interface IEnumerateReferencesStrategy
{
    public Task<EnumerateRepositoryReferenceResponse> EnumerateReferences(
        EnumerateRepositoryReferencesQueryRequest request, 
        CredentialsMessage credentials, 
        CancellationToken cancellationToken);
}
