/*
 * Requests a bundle for one repository identified within a given storage.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.GitCopy;

public class RequestRepositoryBundleEvent : EventBusInternalMessage
{
    public required string StorageId { get; init; }
    public required string RepositoryId { get; init; }
}
