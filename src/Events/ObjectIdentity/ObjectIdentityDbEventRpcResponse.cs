/*
 * RPC reply that carries an object identity's id, its optional hash and its type.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ObjectIdentity;

[Serializable]
public sealed class ObjectIdentityDbEventRpcResponse : RpcResponse
{
    public ObjectIdentityDbEventRpcResponse(string objectIdentityId, string objectIdentityHash, ObjectIdentityType type)
    {
        // Only the id is null-checked; a null hash is accepted and kept.
        ObjectIdentityId = objectIdentityId ?? throw new ArgumentNullException(nameof(objectIdentityId));
        ObjectIdentityHash = objectIdentityHash;
        Type = type;
    }
    
    /// <summary>
    /// Leaves every property at its default. ObjectIdentityHash is init-only, so it can then be set
    /// only in an object initialiser or by a serializer.
    /// </summary>
    public ObjectIdentityDbEventRpcResponse()
    {}

    public string                            ObjectIdentityId   { get; set; }
    public string?                            ObjectIdentityHash { get; init; }
    public ObjectIdentityType                  Type               { get; set; }
}
