/*
 * Returns the discovery events built for each extracted, non-skipped file of an archive.
 */
using jalridex.mdcs.common;
using Mddso.Common.Events.Discovery;

namespace Mddso.Common.Mediator.DiscoverArchive;

public class DiscoverArchiveCommandResponse : HandlerResponse
{
    public required List<ObjectDiscoveryFinishedEvent> DiscoveredFiles { get; init; }
}
