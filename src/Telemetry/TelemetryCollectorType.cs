using System.Text.Json.Serialization;

namespace Mddso.Common.Telemetry;

/// <summary>
/// Serialized as a string, not a number, so values stay readable in JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<TelemetryCollectorType>))]
public enum TelemetryCollectorType
{
	/// <summary>
	/// The JSON text is "OPSWAT" rather than the member name "Opswat".
	/// </summary>
	[JsonStringEnumMemberName("OPSWAT")]
	Opswat,
	Custom,
	/// <summary>
	/// Metrics-only collector: it gets no trace endpoint.
	/// </summary>
	Metrics
}
