using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Resilience;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.Logging;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Interfaces;

public sealed class DiscoveryRequestFinishedHandler : IDiscoveryRequestFinishedHandler
{
    private readonly IFileRepository _fileRepository;
    private readonly IStorageEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<DiscoveryRequestFinishedHandler> _logger;

    public DiscoveryRequestFinishedHandler(
        IFileRepository fileRepository,
        IStorageEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        ILogger<DiscoveryRequestFinishedHandler> logger)
    {
        _fileRepository = fileRepository;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }
    /// <summary>
    /// Waits for pending files only when objects were found, then publishes the finished event,
    /// then republishes each subfolder.
    /// </summary>
    public async Task HandleDiscoveryRequestFinished(ScanMessage scanMessage, DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, ProtocolType protocolType, CancellationToken cancellationToken = default)
    {

        // Fails fast before any logging or publishing happens.
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogInformation("Handling discovery request finished for scan {ScanId} with protocol {ProtocolType}.", scanMessage.Id, protocolType);

        // A null or empty DiscoveredObjects list skips the wait entirely.
        if (discoveryRequestFinishedInformation.DiscoveredObjects?.Count > 0)
        {
            _logger.LogDebug("Scan {ScanId} discovered {Count} objects. Waiting for pending files to be processed.", scanMessage.Id, discoveryRequestFinishedInformation.DiscoveredObjects.Count);

            // If a scan is configured with include sub-folders option and the sub-folders count is greater than the default throttle help count,
            // we might hit DbContext disposed exceptions because the DbContext is disposed while the sub-discoveries are still in progress.
            _ = await DiscoveryThrottlePolicies.DiscoveryThrottleNoPendingFilesPolicy.ExecuteAsync(
                async _ => await _fileRepository.AnyPendingFiles(scanMessage.Id, cancellationToken),
                cancellationToken);
        }

        // Publish the discovery request finished event for the main discovery queue.
        _logger.LogDebug("Publishing discovery request finished event for scan {ScanId}.", scanMessage.Id);
        // Published before the subfolders so the main queue sees this request finish first.
        await _eventBusService.PublishDiscoveryRequestFinished(new DiscoveryRequestFinishedEvent
        {
            TenantId = _tenantProvider.TenantId,
            ScanId = scanMessage.Id,
            ScanExecutionId = scanMessage.ExecutionId,
            DiscoveryRequestFinishedInformation = discoveryRequestFinishedInformation
        }, cancellationToken);

        // Decoupling the discovery publishing for the subfolder from the discovery request available event handler is required
        // because downstream subscribers of the discovery request available event might also publish it. This ends up
        // cancelling the token by force while the subscribing services are not even ready to handle an event of this type.
        // Each subfolder becomes a new start discovery event; an empty SubFolders sequence
        // publishes nothing.
        await HandleDiscoveryFinished(discoveryRequestFinishedInformation.SubFolders, scanMessage, protocolType, cancellationToken);
    }

    /// <summary>
    /// Events go out one at a time in sequence order; a cancellation midway leaves later folders
    /// unpublished.
    /// </summary>
    private async Task HandleDiscoveryFinished(IEnumerable<string> subFolders, ScanMessage scanMessage, ProtocolType protocolType, CancellationToken cancellationToken)
    {
        foreach (var folder in subFolders)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger.LogDebug("Re-publishing start discovery event for subfolder {Folder} in scan {ScanId}.", folder, scanMessage.Id);

            var directoryDiscoveryInformation = new DirectoryDiscoveryInformation(folder, scanMessage.ExecutionId)
            {
                StorageProtocolType = protocolType
            };

            // Republished events carry empty user fields, so they are not tied to a user.
            await _eventBusService.RePublishStartDiscoveryEvent(new StartDiscoveryEvent
            {
                TenantId = _tenantProvider.TenantId,
                ScanId = scanMessage.Id,
                DiscoveryInformation = directoryDiscoveryInformation,
                UserInfo = new UserInfo
                {
                    UserId = string.Empty,
                    UserName = string.Empty
                }
            }, cancellationToken);
        }
    }
}
