/*
 * Bus message requesting the CVEs of one package by id.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class GetPackageCvesEvent : EventBusInternalMessage
{
    public required string PackageId { get; init; }
}
