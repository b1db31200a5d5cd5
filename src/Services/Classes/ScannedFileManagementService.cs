/*
 * Once the event bus host starts it, opens a subscription that passes each delete-scanned-files
 * event to the resource tracker, which deletes the local files and folders tracked for that
 * event's scan ID.
 */
using Mddso.Common.Events;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Services.Classes;

public class ScannedFileManagementService : IScannedFileManagementService, IEventBusHostedService
{
    private readonly IStorageEventBusService _eventBusService;
    private readonly IResourceTracker _fileTracker;
    public ScannedFileManagementService(IStorageEventBusService eventBusService, IResourceTracker fileTracker)
    {
        _eventBusService = eventBusService;
        _fileTracker = fileTracker;
    }
     public async Task OnStarted(CancellationToken cancellationToken = default)
    {
       // Subscribe to delete scanned files event
       await _eventBusService.SubscribeToDeleteScannedFilesEvent(async (e, c) =>
        {
            // The handler completes only after the tracker's removal finishes.
            await _fileTracker.Remove(e.ScanId, cancellationToken);
        }, cancellationToken);
    }

}
