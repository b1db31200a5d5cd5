/*
 * Reads and writes FileDiscoveryFilterConfiguration as a flat JSON object with the properties
 * IsEnabled and DaysBeforeRescan. Reading returns null for a non-object token, or when either
 * field is still null at the closing brace. Writing emits both fields.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Mddso.Common.Models;

namespace Mddso.Common.Converters;

public class FileDiscoveryFilterConfigurationConverter : JsonConverter<FileDiscoveryFilterConfiguration> {
	public override FileDiscoveryFilterConfiguration Read(ref Utf8JsonReader reader, Type typeToConvert,
		JsonSerializerOptions options) {
		if (reader.TokenType != JsonTokenType.StartObject) return null;

		bool? isEnabled = null;
		int? daysBeforeRescan = null;

		while (reader.Read()) {
			if (reader.TokenType == JsonTokenType.EndObject) {
				if (isEnabled.HasValue && daysBeforeRescan.HasValue)
					return new FileDiscoveryFilterConfiguration { IsEnabled = isEnabled.Value, DaysBeforeRescan = daysBeforeRescan.Value, };
				return null;
			}

			if (reader.TokenType != JsonTokenType.PropertyName) continue;
			var propertyName = reader.GetString();
			// Moves onto the value token so the switch reads it. For unknown names, Skip then
			// passes over the whole value, including nested objects or arrays.
			reader.Read();

			// Names match case-sensitively. A repeated property overwrites the earlier value, even
			// with null.
			switch (propertyName) {
				case "IsEnabled":
					isEnabled = reader.TokenType == JsonTokenType.Null ? null : reader.GetBoolean();
					break;
				case "DaysBeforeRescan":
					daysBeforeRescan = ReadInt32(ref reader);
					break;
				default:
					reader.Skip();
					break;
			}
		}

		return null;
	}

	public override void Write(Utf8JsonWriter writer, FileDiscoveryFilterConfiguration value,
		JsonSerializerOptions options) {
		writer.WriteStartObject();
		writer.WriteBoolean("IsEnabled", value.IsEnabled);
		writer.WriteNumber("DaysBeforeRescan", value.DaysBeforeRescan);
		writer.WriteEndObject();
	}

	/// <summary>
	/// Accepts numbers or numeric strings, so "7" gives 7 and "abc" gives null. Any other token
	/// type, such as a boolean, throws.
	/// </summary>
	private static int? ReadInt32(ref Utf8JsonReader reader) {
		return reader.TokenType switch {
			JsonTokenType.String => int.TryParse(reader.GetString(), out var result) ? result : null,
			JsonTokenType.Number => reader.GetInt32(),
			JsonTokenType.Null => null,
			_ => throw new JsonException($"Unexpected token type for DaysBeforeRescan: {reader.TokenType}")
		};
	}
}
