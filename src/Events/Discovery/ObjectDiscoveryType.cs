/*
 * Distinguishes discovery, rediscovery and on-demand object discovery; Discovery is the default
 * zero value.
 */
namespace Mddso.Common.Events.Discovery;

public enum ObjectDiscoveryType
{
    Discovery,
    Rediscovery,
    OnDemand
}
