// Stand-in for the maker's mdcs.common package: what a discovered object is and how to download it.
using System.Text.Json.Serialization;

namespace jalridex.mdcs.common;

public class ObjectInformation
{
    public string ScanId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string Hash { get; set; } = string.Empty;
    public long Size { get; set; }
    public string ObjectStorageMetadata { get; set; } = string.Empty;
    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }
    public string? StorageLocation { get; set; }
    public string? PathForDisplay { get; set; }
}

// The derived descriptors keep their data through the bus's JSON, as the events carry them under this base.
[JsonDerivedType(typeof(GrpcDownloadObjectInformation), nameof(GrpcDownloadObjectInformation))]
[JsonDerivedType(typeof(RestNoSizeDownloadObjectInformation), nameof(RestNoSizeDownloadObjectInformation))]
public class DownloadObjectInformation
{
    public DownloadProtocol Protocol { get; init; }
    public long Length { get; init; }
}
