/*
 * Passes every discovered object through to be scanned, ignoring the scan id and the rescan days.
 */
using Mddso.Common.Events.Discovery;
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Selects every discovered object.
/// </summary>
public class NoOperationFileDiscoverySelector : IFileDiscoverySelector
{
    /// <summary>
    /// Returns the same list instance, not a copy.
    /// </summary>
    public Task<List<ObjectDiscoveryFinishedEvent>> SelectFilesForDiscovery(List<ObjectDiscoveryFinishedEvent> filesInCurrentScan,
        string scanId, int daysBeforeRescan, CancellationToken cancellationToken = default) =>
        Task.FromResult(filesInCurrentScan);
}
