/*
 * Request whose members are all optional: an existing identity's id and hash, data to create and
 * link, and a temporary identity. Nothing here enforces which combination is set.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ObjectIdentity;

[Serializable]
public sealed class CreateAndLinkObjectIdentityDbRequest
{
    public string?                            ObjectIdentityId          { get; set; }
    public string?                            ObjectIdentityHash        { get; set; }
    public CreateAndLinkObjectIdentityData?   CreateAndLinkObjectIdentityData { get; set; }
    public ObjectIdentityDbEventRpcResponse?      TempObjectIdentity        { get; set; }
}
