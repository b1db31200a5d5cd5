/*
 * Reply carrying a storage's resources as a nullable sequence of strings.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

[Serializable]
public class EnumerateStorageResourcesResponse : RpcResponse
{
    public IEnumerable<string>? Resources { get; init; }
}
