/*
 * Contract for asynchronously listing the workspaces reachable with the given credentials.
 */
using Mddso.Common.RpcResponses;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

public interface IEnumerateWorkspaceStrategy
{
    public Task<EnumerateStorageResourcesResponse> EnumerateWorkspaces(CredentialsMessage credentialMessage);
}
