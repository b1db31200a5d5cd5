/*
 * Reads and writes AdditionalProperties as JSON for System.Text.Json. Reading keeps going past bad
 * input rather than throwing: wrong token kinds, unknown names and non-string values are skipped.
 * Writing emits only the properties that are not null, each under its PascalCase name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Data.Projections;

public sealed class AdditionalPropertiesConverter : JsonConverter<AdditionalProperties>
{
    /// <summary>
    /// A JSON null gives a null result, while every other input gives an instance, even when the
    /// input is malformed.
    /// </summary>
    public override AdditionalProperties? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        try
        {
            var result = new AdditionalProperties();

            // A non-object value such as "abc" or [1,2] is skipped in full, so the reader ends on
            // that value's last token, and an empty instance comes back.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                reader.Skip();
                return result;
            }

            // Each pass reads one property name and then steps onto its value. EndObject at this
            // depth ends the loop, and reading stops at the closing brace of this object.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string? propertyName = reader.GetString();
                    reader.Read();

                    try
                    {
                        // GetString throws for numbers, booleans, objects and arrays. The inner
                        // catch handles that and leaves the property at null. For
                        // {"PackageType":5}, PackageType stays null and reading moves on to the
                        // next name.
                        string? value = reader.TokenType == JsonTokenType.Null ? null : reader.GetString();

                        // Each name matches only in its PascalCase or camelCase spelling.
                        // "REPOSITORYID" falls to the default case and is dropped.
                        switch (propertyName)
                        {
                            case "RepositoryId" or "repositoryId":
                                result.RepositoryId = value;
                                break;
                            case "RepositoryName" or "repositoryName":
                                result.RepositoryName = value;
                                break;
                            case "RepositoryReference" or "repositoryReference":
                                result.RepositoryReference = value;
                                break;
                            case "RepositoryRevision" or "repositoryRevision":
                                result.RepositoryRevision = value;
                                break;
                            case "RepositoryType" or "repositoryType":
                                result.RepositoryType = value;
                                break;
                            case "PackageType" or "packageType":
                                result.PackageType = value;
                                break;
                            case "ScanTargetPath" or "scanTargetPath":
                                result.ScanTargetPath = value;
                                break;
                            case "Connection" or "connection":
                                result.Connection = value;
                                break;
                            case "Organization" or "organization":
                                result.Organization = value;
                                break;
                            case "ServiceName" or "serviceName":
                                result.ServiceName = value;
                                break;
                            case "ProtocolType" or "protocolType":
                                result.ProtocolType = value;
                                break;
                            case "WorkflowId" or "workflowId":
                                result.WorkflowId = value;
                                break;
                            case "WorkflowName" or "workflowName":
                                result.WorkflowName = value;
                                break;
                            case "Metadata" or "metadata":
                                result.Metadata = value;
                                break;
                            case "FolderPath" or "folderPath":
                                result.FolderPath = value;
                                break;
                            case "TransmissionId" or "transmissionId":
                                result.TransmissionId = value;
                                break;
                            default:
                                // An unknown name whose value is a string reaches this point. Skip
                                // on a single token does not move the reader. Object and array
                                // values never get here, because GetString has already thrown for
                                // them.
                                reader.Skip();
                                break;
                        }
                    }
                    catch
                    {
                        // After GetString fails on a nested object or array, the reader sits on
                        // its opening token. Skipping to the matching end token keeps the next
                        // Read in line with the outer object. Example:
                        // {"repositoryId":"r1","Extra":{"a":1}} gives RepositoryId "r1", and Extra
                        // is passed over.
                        if (reader.TokenType is JsonTokenType.StartObject or JsonTokenType.StartArray)
                        {
                            reader.Skip();
                        }
                    }
                }
            }

            return result;
        }
        catch
        {
            // A failure outside the per-property catch discards any values already read and gives
            // an empty instance instead of throwing.
            return new AdditionalProperties();
        }
    }

    /// <summary>
    /// The names are written in fixed PascalCase, whatever naming policy the options set. Read
    /// accepts these names, so what is written here reads back into the same values.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, AdditionalProperties? value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        WriteStringProperty(writer, "RepositoryId", value.RepositoryId);
        WriteStringProperty(writer, "RepositoryName", value.RepositoryName);
        WriteStringProperty(writer, "RepositoryReference", value.RepositoryReference);
        WriteStringProperty(writer, "RepositoryRevision", value.RepositoryRevision);
        WriteStringProperty(writer, "RepositoryType", value.RepositoryType);
        WriteStringProperty(writer, "PackageType", value.PackageType);
        WriteStringProperty(writer, "ScanTargetPath", value.ScanTargetPath);
        WriteStringProperty(writer, "Connection", value.Connection);
        WriteStringProperty(writer, "Organization", value.Organization);
        WriteStringProperty(writer, "ServiceName", value.ServiceName);
        WriteStringProperty(writer, "ProtocolType", value.ProtocolType);
        WriteStringProperty(writer, "WorkflowId", value.WorkflowId);
        WriteStringProperty(writer, "WorkflowName", value.WorkflowName);
        WriteStringProperty(writer, "Metadata", value.Metadata);
        WriteStringProperty(writer, "FolderPath", value.FolderPath);
        WriteStringProperty(writer, "TransmissionId", value.TransmissionId);

        writer.WriteEndObject();
    }

    /// <summary>
    /// Null values are left out rather than written as JSON null. On reading back, an absent name
    /// and a null value both leave the property at null.
    /// </summary>
    private static void WriteStringProperty(Utf8JsonWriter writer, string propertyName, string? value)
    {
        if (value != null)
        {
            writer.WriteString(propertyName, value);
        }
    }
}
