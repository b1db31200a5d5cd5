using Mddso.Common.Models;

namespace Mddso.Common.Extensions;

/// <summary>
/// Groups the storage protocols by how their objects are discovered, which decides the file
/// selector and whether a service hands out repository bundles over gRPC.
/// </summary>
public static class ProtocolTypeExtensions
{
    public enum ProtocolCategory
    {
        Unknown,
        Enumeration,
        EnumerationArchive,
        GitBundle,
        GitLfs
    }

    public static ProtocolCategory GetCategory(this ProtocolType protocolType) => protocolType switch
    {
        ProtocolType.DirectFile => ProtocolCategory.Enumeration,
        ProtocolType.Archive => ProtocolCategory.EnumerationArchive,
        ProtocolType.Git => ProtocolCategory.GitBundle,
        ProtocolType.GitLfs => ProtocolCategory.GitLfs,
        _ => ProtocolCategory.Unknown
    };

    /// <summary>
    /// Git repositories travel between domains as bundles streamed by the InternalFileTransfer
    /// service, so only their services answer address requests and accept bundles.
    /// </summary>
    public static bool ServesGrpcBundles(this ProtocolType protocolType) =>
        protocolType.GetCategory() == ProtocolCategory.GitBundle;
}
