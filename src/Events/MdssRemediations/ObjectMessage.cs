using System.Text.Json.Serialization;

namespace Mddso.Common.Events.MdssRemediations;

/// <summary>
/// One stored object as sent to consumers, with its pending triggered and remediation actions.
/// </summary>
[Serializable]
public sealed class ObjectMessage
{
    public string Id              { get; set; }
    public string Name            { get; set; }
    public string Path            { get; set; }
    public string Hash            { get; set; }
    
    public DateTime LastModified   { get; set; }
    public string ScanId          { get; set; }
    public long Size              { get; set; }
    /// <summary>
    /// Init-only and nullable; null means no actions were given.
    /// </summary>
    public IList<ObjectTriggeredAction>? ObjectTriggeredActions { get; init; }
    public IList<ObjectMessageRemediationAction>? ObjectRemediationActions { get; init; }
    /// <summary>
    /// Null means no storage metadata was sent.
    /// </summary>
    public string? ObjectStorageMetadata { get; set; }

    /// <summary>
    /// Special path having the Storage separator as its last characters
    /// UI relies on this in order to expand a folder
    /// </summary>
    public string PathForDisplay { get; set; } = null!;
}

[Serializable]
public sealed class ObjectTriggeredAction
{
    public ObjectTriggeredActionStatus ActionStatus { get; set; }
    
    /// <summary>
    /// Sent under the JSON name "TriggeredActionType", so renaming the property does not change the
    /// wire name.
    /// </summary>
    [JsonPropertyName("TriggeredActionType")]
    public ObjectTriggeredActionType   ActionType   { get; set; }
}
