using Mddso.Common.Events.Discovery;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Picks, from a scan's discovered objects, those that still need scanning.
/// </summary>
public interface IFileDiscoverySelector
{
    Task<List<ObjectDiscoveryFinishedEvent>> SelectFilesForDiscovery(List<ObjectDiscoveryFinishedEvent> filesInCurrentScan,
        string scanId, int daysBeforeRescan, CancellationToken cancellationToken = default);
}
