/*
 * Result of one discovery request: its finished state, the folder it covered, the sub-folders it
 * found, any errors and the objects it discovered. Each public constructor fills the fields it is
 * not given with empty values. Each also rejects null arguments with
 * DiscoveryRequestFinishedInformationArgumentNullException, so the collections start non-null. The
 * same fields round-trip through System.Text.Json and ISerializable, and both leave
 * DiscoveredObjects out. DiscoveryRequestFinishedEvent wraps this result with its scan
 * identifiers.
 */
using System.Text.Json.Serialization;
using System.Runtime.Serialization;
#pragma warning restore SYSLIB0051
namespace Mddso.Common.Events.Discovery;

/// <summary>
/// The argument name becomes the ParamName of the base ArgumentNullException.
/// </summary>
public sealed class DiscoveryRequestFinishedInformationArgumentNullException : ArgumentNullException
{
    public DiscoveryRequestFinishedInformationArgumentNullException(string variableName) : base(variableName)
    { }
}

[Serializable]
public sealed class DiscoveryRequestFinishedInformation : ISerializable
{
    public DiscoveryRequestFinishedState DiscoveryRequestFinishedState { get; init; }
    /// <summary>
    /// No constructor sets this, so it stays null unless assigned in an initializer, and reads of
    /// Count need a null check first.
    /// </summary>
    [JsonIgnore]
    public List<ObjectDiscoveryFinishedEvent> DiscoveredObjects { get; init; }
    public string CurrentFolderDetails { get; init; }
    public IEnumerable<string> SubFolders { get; init; }
    public IEnumerable<string> Errors { get; init; }

    /// <summary>
    /// State-only form: the folder details are empty and both collections are empty arrays.
    /// </summary>
    public DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState discoveryRequestFinishedState)
    {
        DiscoveryRequestFinishedState = discoveryRequestFinishedState;
        CurrentFolderDetails = string.Empty;
        SubFolders = Array.Empty<string>();
        Errors = Array.Empty<string>();
    }
    public DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState discoveryRequestFinishedState, string currentFolderDetails)
    {
        DiscoveryRequestFinishedState = discoveryRequestFinishedState;
        CurrentFolderDetails = currentFolderDetails ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(currentFolderDetails));
        SubFolders = Array.Empty<string>();
        Errors = Array.Empty<string>();
    }

    /// <summary>
    /// Errors-only form; a null errors argument throws rather than becoming empty.
    /// </summary>
    public DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState discoveryRequestFinishedState, IEnumerable<string> errors)
    {
        DiscoveryRequestFinishedState = discoveryRequestFinishedState;
        CurrentFolderDetails = string.Empty;
        SubFolders = Array.Empty<string>();
        Errors = errors ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(errors));
    }

    /// <summary>
    /// System.Text.Json builds instances through this constructor, binding JSON fields to
    /// parameters by name. Errors starts empty here.
    /// </summary>
    [JsonConstructor]
    public DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState discoveryRequestFinishedState, string currentFolderDetails, IEnumerable<string> subFolders)
    {
        DiscoveryRequestFinishedState = discoveryRequestFinishedState;
        CurrentFolderDetails = currentFolderDetails ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(currentFolderDetails));
        SubFolders = subFolders ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(subFolders));
        Errors = Array.Empty<string>();
    }

    public DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState discoveryRequestFinishedState, string currentFolderDetails, IEnumerable<string> subFolders, IEnumerable<string> errors)
    {
        DiscoveryRequestFinishedState = discoveryRequestFinishedState;
        CurrentFolderDetails = currentFolderDetails ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(currentFolderDetails));
        SubFolders = subFolders ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(subFolders));
        Errors = errors ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(errors));
    }

    //Deserialization method
    private DiscoveryRequestFinishedInformation(SerializationInfo info, StreamingContext context)
    {
        // Reads the keys written by GetObjectData, and SerializationInfo throws when a key is
        // absent. A stored null folder or SubFolders throws, while a stored null Errors becomes an
        // empty array.
        DiscoveryRequestFinishedState = (DiscoveryRequestFinishedState)info.GetValue(nameof(DiscoveryRequestFinishedState), typeof(DiscoveryRequestFinishedState));
        CurrentFolderDetails = info.GetString(nameof(CurrentFolderDetails)) ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(CurrentFolderDetails));
        SubFolders = (IEnumerable<string>)info.GetValue(nameof(SubFolders), typeof(IEnumerable<string>)) ?? throw new DiscoveryRequestFinishedInformationArgumentNullException(nameof(SubFolders));
        Errors = (IEnumerable<string>)info.GetValue(nameof(Errors), typeof(IEnumerable<string>)) ?? Array.Empty<string>();
    }

    //Serialization method
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Key names come from nameof, so renaming a property changes the key read back.
        // DiscoveredObjects is not written and is null after deserialization.
        info.AddValue(nameof(DiscoveryRequestFinishedState), DiscoveryRequestFinishedState);
        info.AddValue(nameof(CurrentFolderDetails), CurrentFolderDetails);
        info.AddValue(nameof(SubFolders), SubFolders, typeof(IEnumerable<string>));
        info.AddValue(nameof(Errors), Errors, typeof(IEnumerable<string>));
    }
}

/// <summary>
/// Envelope sent when a discovery request finishes, carrying the scan and execution identifiers
/// alongside the result.
/// </summary>
[Serializable]
public sealed class DiscoveryRequestFinishedEvent : jalridex.mdss.eventbus.common.EventBusInternalMessage
{
    public required string ScanId { get; init; }
    public required string ScanExecutionId { get; init; }
    public required DiscoveryRequestFinishedInformation DiscoveryRequestFinishedInformation { get; init; }
}
