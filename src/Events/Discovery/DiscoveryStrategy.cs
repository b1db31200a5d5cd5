/*
 * Lists the discovery strategies: regular, image archive and archive extraction, with regular as
 * the default.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;

namespace Mddso.Common.Events.Discovery;


public enum DiscoveryStrategy
{
    RegularDiscovery, 
    ImageArchiveDiscovery, 
    ArchiveExtractionDiscovery
}
