/*
 * Mutable shape for storage metadata read from a message, with every text field optional; it is
 * mapped onto the required-field RemediationStorageMessage.
 */
using Mddso.Common.Events;

namespace Mddso.Common.Helpers;

public sealed class RemediationGenericStorage
{
    public string? Name { get; set; }
    public string? Id { get; set; }
    public string? ClientId { get; set; }
    public StorageTypeMessage StorageType { get; set; }
    public string? Source { get; set; }
    public string? StorageFunctionality { get; set; }
}
