/*
 * Names the discovery scope: a whole storage, one directory or one object.
 */
using Mddso.Common.Models;

namespace Mddso.Common.Events.Discovery;

public enum DiscoveryMode
{
    Storage,
    Directory,
    Object
}
