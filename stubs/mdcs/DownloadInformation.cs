// Stand-in for the maker's mdcs.common package: the download protocols and the descriptors of a gRPC or a plain HTTP download.
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.common;

public enum DownloadProtocol
{
    NoSize,
    SimpleLvfs,
    Grpc
}

/// <summary>A file served by a peer's ObjectOperations gRPC service; source and credentials are JSON.</summary>
public class GrpcDownloadObjectInformation : DownloadObjectInformation
{
    public string ObjectPath { get; init; } = string.Empty;
    public string SourceMessage { get; init; } = string.Empty;
    public string CredentialsMessage { get; init; } = string.Empty;
    public JsonElement DownloadObjectConfiguration { get; init; }
}

public class GrpcDownloadObjectConfiguration
{
    public StorageProtocolType Protocol { get; init; }
}

/// <summary>An HTTP GET of a URL whose length is not known beforehand.</summary>
public class RestNoSizeDownloadObjectInformation : DownloadObjectInformation
{
    public required Uri DownloadEndpoint { get; init; }
    public required string FileName { get; init; }
    public Dictionary<string, string>? Headers { get; init; }
}
