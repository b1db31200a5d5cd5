namespace Mddso.Common.Events;

/// <summary>
/// JSON content of a StorageDbQueryMessage that asks for one storage by id.
/// </summary>
public sealed record GetStorageByIdRequest(string StorageId);
