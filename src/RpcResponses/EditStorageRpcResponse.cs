/*
 * Reply to a storage-edit request, carrying the updated storage on success.
 */
using Mddso.Common.Events.Discovery;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

[Serializable]
public sealed class EditStorageRpcResponse : RpcResponse
{
    public StorageMessage? UpdatedStorage { get; init; }
}
