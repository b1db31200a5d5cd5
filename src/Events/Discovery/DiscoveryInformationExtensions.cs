/*
 * Type checks on DiscoveryInformation that return a fallback value instead of throwing.
 */
namespace Mddso.Common.Events.Discovery;

public static class DiscoveryInformationExtensions
{
    /// <summary>
    /// True only for an ObjectDiscoveryInformation marked Rediscovery; every other subtype gives
    /// false.
    /// </summary>
    public static bool IsObjectRediscovery(this DiscoveryInformation discoveryInformation)
        => discoveryInformation is ObjectDiscoveryInformation objectDiscoveryInformation && objectDiscoveryInformation.ObjectDiscoveryType == ObjectDiscoveryType.Rediscovery;
    /// <summary>
    /// Non-directory instances give string.Empty rather than null.
    /// </summary>
    public static string GetSerializedDirectoryDetails(this DiscoveryInformation discoveryInformation)
    {
        return discoveryInformation is DirectoryDiscoveryInformation directoryDiscoveryInformation ? directoryDiscoveryInformation.DirectoryDetails : string.Empty;
    }
}
