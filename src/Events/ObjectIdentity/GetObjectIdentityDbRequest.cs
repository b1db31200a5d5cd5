/*
 * Wraps optional ObjectIdentityQueryData as the payload of an identity lookup.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ObjectIdentity;
[Serializable]
public sealed class GetObjectIdentityDbRequest
{
    public ObjectIdentityQueryData? ObjectIdentityQueryData { get; set; }
}
