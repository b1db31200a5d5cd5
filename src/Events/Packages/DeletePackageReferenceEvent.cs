/*
 * Identifies one reference of a package by package id, connection, repository and reference name,
 * all required.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

[Serializable]
public class DeletePackageReferenceEvent : EventBusInternalMessage
{
    public required string PackageId { get; init; }
    public required string Connection { get; init; }
    public required string Repository { get; init; }
    public required string Reference { get; init; }
}
