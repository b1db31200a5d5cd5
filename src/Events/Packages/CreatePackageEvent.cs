/*
 * Bus message that carries a complete Package to create; Package is required.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class CreatePackageEvent : EventBusInternalMessage
{
    public required Package Package { get; init; }
}
