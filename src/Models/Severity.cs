global using SeverityDto = Mddso.Common.Models.Severity;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

/// <summary>
/// Vulnerability severity. The numbers are stored (package vulnerabilities in jsonb), so existing
/// members keep their values. The REST DTOs use the same type under the name SeverityDto.
/// </summary>
public enum Severity
{
    Unknown = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4
}

/// <summary>
/// Reads a severity from the scan engine's JSON without failing on what it does not know: names in
/// any case, numbers that name a member, and anything else as Unknown.
/// </summary>
public sealed class LenientSeverityConverter : JsonConverter<Severity>
{
    public override Severity Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                var text = reader.GetString();
                return !string.IsNullOrWhiteSpace(text)
                       && !int.TryParse(text, out _)
                       && Enum.TryParse<Severity>(text.Trim(), ignoreCase: true, out var parsed)
                    ? parsed
                    : Severity.Unknown;
            case JsonTokenType.Number:
                return reader.TryGetInt32(out var number) && Enum.IsDefined(typeof(Severity), number)
                    ? (Severity)number
                    : Severity.Unknown;
            default:
                reader.Skip();
                return Severity.Unknown;
        }
    }

    public override void Write(Utf8JsonWriter writer, Severity value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.ToString().ToLowerInvariant());
}
