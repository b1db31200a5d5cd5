using System.Text.Json.Serialization;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class DirectoryDiscoveryInformation : DiscoveryInformation
{
    /// <summary>
    /// Sets the mode itself, so a deserialized instance is always in Directory mode.
    /// </summary>
    [JsonConstructor]
    public DirectoryDiscoveryInformation(string directoryDetails, string scanExecutionId)
    {
        DirectoryDetails = directoryDetails;
        ScanExecutionId = scanExecutionId;
        DiscoveryMode = DiscoveryMode.Directory;
    }

    /// <summary>
    /// Holds serialized folder details as a string.
    /// </summary>
    public string DirectoryDetails { get; set; }
    /// <summary>
    /// The unique identifier of a scan execution. Useful for deduplication of start discovery requests, since the directory
    /// discovery works by periodically listing directories of different depths.
    /// </summary>
    [JsonInclude]
    public string ScanExecutionId { get; set; }
}
