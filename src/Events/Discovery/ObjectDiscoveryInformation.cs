/*
 * Object-mode discovery request. The constructor fixes DiscoveryMode to Object, while
 * ObjectDiscoveryType keeps its default unless set, which the converter does from JSON.
 */
using System.Text.Json.Serialization;

namespace Mddso.Common.Events.Discovery;

[Serializable]
public sealed class ObjectDiscoveryInformation : DiscoveryInformation
{
    [JsonConstructor]
    public ObjectDiscoveryInformation(string objectMetadata)
    {
        ObjectMetadata = objectMetadata;
        DiscoveryMode = DiscoveryMode.Object;
    }

    [JsonInclude]
    public string ObjectMetadata { get; set; }
    public ObjectDiscoveryType ObjectDiscoveryType { get; set; }
}
