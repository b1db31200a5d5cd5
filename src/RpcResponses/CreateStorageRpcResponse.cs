/*
 * Reply to a storage-creation request, carrying the created storage on success.
 */
using Mddso.Common.Events.Discovery;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

[Serializable]
public sealed class CreateStorageRpcResponse : RpcResponse
{
    public StorageMessage? StorageMessage { get; init; }
}
