/*
 * Holds the telemetry constants in nested static classes: instrumentation source names,
 * environment variable names, metric instrument names, tag keys and units. The class is internal,
 * so only this assembly can refer to them.
 */
namespace Mddso.Common.Telemetry;

internal static class TelemetryConstants
{
	/// <summary>
	/// The service name matches the mdssc prefix on every metric name below.
	/// </summary>
	public const string DefaultServiceName = "mdssc";
	public const string DefaultBuildVersion = "0.0.0";
	/// <summary>
	/// The trailing .* lets one registration cover every activity source under that prefix, whereas
	/// the Npgsql entry is a single exact name.
	/// </summary>
	public const string ProxyActivitySourceWildcard = "Mddso.Proxy.*";
	public const string RabbitMqActivitySourceWildcard = "RabbitMQ.Client.*";
	public const string NpgsqlActivitySourceName = "Npgsql";
	/// <summary>
	/// The value is in seconds, so 30 means a snapshot lifetime of half a minute.
	/// </summary>
	public const int InventorySnapshotTtlSeconds = 30;

	/// <summary>
	/// These are the names of environment variables, not their values; reading OPTEL_METER_NAME
	/// gives the configured meter name.
	/// </summary>
	public static class EnvVars
	{
		public const string ActivitySourceName = "OPTEL_ACTIVITY_SOURCENAME";
		public const string MeterName = "OPTEL_METER_NAME";
		public const string BuildVersion = "BUILD_VERSION";
		public const string OpswatCollectorEndpoint = "OPTEL_OPSWAT_COLLECTOR_ENDPOINT";
		public const string OpswatCollectorProtocol = "OPTEL_OPSWAT_COLLECTOR_PROTOCOL";
	}

	/// <summary>
	/// Instrument names use dots for hierarchy and underscores within a segment, as in
	/// load.active_scans.
	/// </summary>
	public static class Metrics
	{
		public const string ScansStarted = "mdssc.scans.started";
		public const string BuildInfo = "mdssc.build.info";

		public const string InventoryConnections = "mdssc.inventory.connections";

		public const string InventoryRepositories = "mdssc.inventory.repositories";

		public const string LoadRepositoriesTotal = "mdssc.load.repositories.total";

		public const string LoadConnectionsTotal = "mdssc.load.connections.total";

		public const string LoadActiveScans = "mdssc.load.active_scans";

		public const string HostDiskTotalBytes = "mdssc.host.disk.total_bytes";

		public const string HostDiskFreeBytes = "mdssc.host.disk.free_bytes";

		public const string ProcessMemoryAvailableBytes = "mdssc.process.memory.available_bytes";
	}

	/// <summary>
	/// These are attribute keys for measurements; service.version, os.type and os.architecture
	/// follow OpenTelemetry semantic convention names.
	/// </summary>
	public static class Tags
	{
		public const string Protocol = "protocol";
		public const string ScanType = "scan.type";
		public const string ServiceVersion = "service.version";
		public const string OsType = "os.type";
		public const string OsArchitecture = "os.architecture";
		public const string ConnectionCategory = "connection.category";
		public const string ConnectionId = "connection.id";
	}

	public static class Units
	{
		// UCUM ("By" = bytes).
		public const string Bytes = "By";
	}
}
