/*
 * Request and reply for extracting scan metadata from a raw payload string for a named storage of
 * a given vendor, with optional credentials. Every reply field is nullable, so a handler fills
 * only what the payload yields.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

using Mddso.Common.Models;

namespace Mddso.Common.Events.WebHooks;

[Serializable]
public class ExtractScanMetadataRequest : EventBusInternalLogMessage
{
    public required StorageVendorType StorageVendor { get; init; }
    public required string Payload { get; init; }
    public required string StorageName { get; init; }
    public string? StorageCredentials { get; init; }
}

[Serializable]
public class ExtractScanMetadataResponse : RpcResponse
{
    public StorageContentType? StorageType { get; init; }
    public string? RepositoryId { get; init; }
    public string? RepositoryName { get; init; }
    public string? ReferenceName { get; init; }
    public string? Username { get; init; }
    public string? Connection { get; init; }
    public string? Organization { get; init; }
    public string? PackageType { get; init; }
    public string? RepositoryType { get; init; }
    public string? ScanTargetPath { get; init; }
}
