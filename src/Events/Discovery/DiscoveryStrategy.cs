using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.eventbus.common.Logger;
using Mddso.Common.Enumerators;
using Mddso.Common.Models;
using Mddso.Common.Models.DiscoveryObjects;

namespace Mddso.Common.Events.Discovery;


/// <summary>
/// Chooses how objects are enumerated: plain listing, image archives or extracted archives.
/// </summary>
public enum DiscoveryStrategy
{
    RegularDiscovery, 
    ImageArchiveDiscovery, 
    ArchiveExtractionDiscovery
}
