/*
 * Defines the input for archive discovery and two metadata shapes used by the handler:
 * DirectoryMetadata as input for each file, and ObjectStorageMetadata as the JSON stored on each
 * discovered object.
 */
using MediatR;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using jalridex.mdcs.common;

namespace Mddso.Common.Mediator.DiscoverArchive;

/// <summary>
/// ScanId keys folder tracking, while the scan id written on each object comes from DiscoveryData.
/// </summary>
public class DiscoverArchiveCommandRequest : IRequest<DiscoverArchiveCommandResponse>
{
    public required string ScanId { get; init; }
    public required ArchiveType ArchiveType { get; init; }
    public required DownloadObjectInformation DownloadInformation { get; init; }
    public required DiscoveryData DiscoveryData { get; init; }
}

/// <summary>
/// The discovery handler never sets StorageProtocolType, so it keeps its default value when
/// serialized.
/// </summary>
public class ObjectStorageMetadata
{
    public required string Path { get; set; }
    public required int RepositoryId { get; set; }
    public required string CommitHash { get; set; }
    public required string LinkSelf { get; set; }
    public ProtocolType StorageProtocolType { get; set; }
}

public class DirectoryMetadata
{
    public required string Path { get; set; }
    public required int RepositoryId { get; set; }
    public required string CommitHash { get; set; }
    public required string LinkSelf { get; set; }
}
