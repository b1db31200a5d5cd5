using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Reads storages and their account credentials over the bus.
/// </summary>
public interface IStorageClient
{
    Task<NewStorage?> GetStorageInfo(string storageId, CancellationToken cancellationToken = default);
    Task<IEnumerable<NewStorage>?> GetStoragesInfo(CancellationToken cancellationToken = default);
    Task<string?> GetStorageCredentials(string storageId, CancellationToken cancellationToken = default);
}
