/*
 * Models storage service state as two JSON-named groups, credential checks and status, each made
 * of nullable flags.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

[Serializable]
public class StorageServiceFunctionality
{
    [JsonPropertyName("credentialsInformation")]
    public required StorageCredentialsInformation CredentialsInformation { get; init; }
    [JsonPropertyName("statusInformation")]
    public required StorageStatusInformation StatusInformation { get; init; }
    /// <summary>
    /// Builds the string anew on each read, with both groups present and every flag written as null
    /// under the default serializer options.
    /// </summary>
    [JsonIgnore]
    public static string GetDefaultValue => JsonSerializer.Serialize(new StorageServiceFunctionality() { CredentialsInformation = new(), StatusInformation = new() });
}
[Serializable]
public class StorageCredentialsInformation
{
    /// <summary>
    /// AuthenticationTokenIsValid and StorageServiceIsEmpty have setters, while the access flags
    /// are init-only.
    /// </summary>
    [JsonPropertyName("authenticationTokenIsValid")]
    public bool? AuthenticationTokenIsValid { get; set; }
    [JsonPropertyName("writeAccessAvailable")]
    public bool? WriteAccessAvailable { get; init; }
    [JsonPropertyName("adminAccessAvailable")]
    public bool? AdminAccessAvailable { get; init; }
}
[Serializable]
public class StorageStatusInformation
{
    [JsonPropertyName("storageServiceIsEmpty")]
    public bool? StorageServiceIsEmpty { get; set; }
}
