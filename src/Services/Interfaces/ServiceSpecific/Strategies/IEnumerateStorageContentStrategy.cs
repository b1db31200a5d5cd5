/*
 * Contract for listing what a storage holds, driven by a storage message and an enumerate event;
 * credentials default to null and the token to default, so callers may omit both.
 */
namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.RpcResponses;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;

public interface IEnumerateStorageContentStrategy
{
    Task<EnumerateStorageContentRpcResponse> EnumerateStorageContent(
        StorageMessage storageMessage, 
        EnumerateStorageContentEvent enumerateStorageContentEvent, 
        CredentialsMessage? credentialMessage = null,
        CancellationToken cancellationToken = default);
}
