/*
 * Bus message with a package id and a replacement Package, both required.
 */
using Mddso.Common.Data.Entities;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class UpdatePackageEvent : EventBusInternalMessage
{
    public required string  PackageId { get; init; }
    public required Package UpdatedPackage { get; init; }
}
