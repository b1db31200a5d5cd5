/*
 * Downloads an archive, extracts it, and turns each extracted file that was not skipped into an
 * ObjectDiscoveryFinishedEvent that points back to this service for retrieval. The handler picks a
 * downloader from the request's download information, then picks an extractor from the download
 * result, so the choice of extractor depends on what the download produced. Folders the extractor
 * reports are registered with the resource tracker under the scan id before the events are built.
 * Each event pairs object metadata with gRPC download details addressed to this service's resolved
 * address and gRPC port.
 */
using System.Text.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;
using Mddso.Common.Classes;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Mediator.DiscoverArchive;

public class DiscoverArchiveCommandHandler : IRequestHandler<DiscoverArchiveCommandRequest, DiscoverArchiveCommandResponse>
{
    private readonly IObjectDownloaderFactory _objectDownloaderFactory;
    private readonly IExtractorFactory _extractorFactory;
    private readonly IManagedAesFactory _aesFactory;
    private readonly IResourceTracker _archiveTracker;
    private readonly IDnsResolver _dnsResolver;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<DiscoverArchiveCommandHandler> _logger;

    public DiscoverArchiveCommandHandler(
        IObjectDownloaderFactory objectDownloaderFactory,
        IExtractorFactory extractorFactory,
        IManagedAesFactory aesFactory,
        IResourceTracker archiveTracker,
        IDnsResolver dnsResolver,
        IEventBusTenantProvider tenantProvider,
        ILogger<DiscoverArchiveCommandHandler> logger)
    {
        _objectDownloaderFactory = objectDownloaderFactory;
        _extractorFactory = extractorFactory;
        _aesFactory = aesFactory;
        _archiveTracker = archiveTracker;
        _dnsResolver = dnsResolver;
        _tenantProvider = tenantProvider;
        _logger = logger;
    } 
    
    /// <summary>
    /// The steps run in a fixed order: download, extract, track folders, then build events. Both
    /// disposable results live until the method returns, and by the rules for using declarations
    /// extractedContent is disposed before downloadResult.
    /// </summary>
    public async Task<DiscoverArchiveCommandResponse> Handle(DiscoverArchiveCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        _logger.LogInformation("Handling {Handler} for ScanId: {ScanId}, ArchiveType: {ArchiveType}", GetType().Name, request.ScanId, request.ArchiveType);

        var archiveDownloader = _objectDownloaderFactory.GetDownloader(request.DownloadInformation);
        
        using var downloadResult = await archiveDownloader.DownloadObjectAsync(request.DownloadInformation, cancellationToken);

        var archiveExtractor = _extractorFactory.GetExtractor(downloadResult);
        
        await using var extractedContent = await archiveExtractor.Extract(downloadResult, request.ArchiveType, cancellationToken);
        
        // Tracking is keyed by the request's ScanId, so every folder the extraction reported is
        // tied to this scan in the tracker.
        foreach (var folder in extractedContent.FoldersToTrack)
            _archiveTracker.TrackFolder(request.ScanId, folder);

        // Files with status Skipped are dropped, and every other file yields one event. ToList
        // runs the projection here, before the using declarations dispose the extracted content
        // and the download result. The DirectoryMetadata passed in carries the same fixed values
        // for every file.
        return new DiscoverArchiveCommandResponse
        {
            DiscoveredFiles = extractedContent.Files.Where(file => file.Status != ExtractionStatus.Skipped)
            .Select(file => new ObjectDiscoveryFinishedEvent
            {
                TenantId = _tenantProvider.TenantId,
                ScanId = request.ScanId,
                ObjectDiscoveryType = ObjectDiscoveryType.Discovery,
                ObjectInformation = CreateObjectInformation(request.DiscoveryData, file, new DirectoryMetadata
                {
                    CommitHash = "",
                    LinkSelf = "",
                    Path = "",
                    RepositoryId = 1,
                }),
                DownloadObjectInformation = CreateDownloadObjectInformation(file, _dnsResolver.ServiceAddress, CommonEnvironmentVariables.GrpcHttpPort.ToString()),
            })
            .ToList()
        };
    }

    /// <summary>
    /// Builds object metadata for one file. ScanId comes from the discovery data's scan message,
    /// not from the request's ScanId. A file without a hash gets a new random GUID string, so such
    /// files effectively never share a hash. If serializing the storage metadata yields null, an
    /// empty string is stored instead. Created and LastModified each read the clock separately.
    /// </summary>
    private static ObjectInformation CreateObjectInformation(DiscoveryData discoveryData, FileInArchive file, DirectoryMetadata directoryMetadata)
    {
        return new ObjectInformation
        {
            ScanId = discoveryData.ScanMessage.Id,
            Name = file.FileName,
            Path = file.FilePath,
            Hash = file.Hash ?? Guid.NewGuid().ToString(),
            Size = file.FileSize,
            ObjectStorageMetadata = JsonParser<ObjectStorageMetadata>.Serialize(new ObjectStorageMetadata
            {
                Path = file.FilePath,
                RepositoryId = directoryMetadata.RepositoryId,
                CommitHash = directoryMetadata.CommitHash,
                LinkSelf = "",
            }) ?? string.Empty,
            Created = DateTime.UtcNow,
            LastModified = DateTime.UtcNow
        };
    }
    
    /// <summary>
    /// Describes how to fetch one extracted file over gRPC from the given server and port, reading
    /// it from its path on disk, with the object configuration marking the storage as local. A new
    /// AES instance is created on every call, so each file's credentials message is encrypted by
    /// its own instance.
    /// </summary>
    private GrpcDownloadObjectInformation CreateDownloadObjectInformation(FileInArchive file, string server, string port)
    {
        var aes = _aesFactory.CreateManagedAes();
        
        return new GrpcDownloadObjectInformation
        {
            Length = file.FileSize,
            ObjectPath = file.PathOnDisk,
            SourceMessage = JsonSerializer.Serialize(new GrpcSourceMessage("", server)),
            CredentialsMessage = JsonSerializer.Serialize(new GrpcCredentialsMessage("", aes.EncryptUtf8ToBase64("."), server, port)),
            Protocol = DownloadProtocol.Grpc,
            DownloadObjectConfiguration =
                JsonParser<GrpcDownloadObjectConfiguration>.SerializeToElement(new GrpcDownloadObjectConfiguration
                {
                    Protocol = StorageProtocolType.Local,
                })
        };
    }
}
