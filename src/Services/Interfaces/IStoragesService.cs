namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Marks the storage-management endpoint (StorageService); its work runs from the bus subscriptions.
/// </summary>
public interface IStoragesService
{
}
