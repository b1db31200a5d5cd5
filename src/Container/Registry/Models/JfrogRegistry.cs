/*
 * Models a JSON listing of package versions, where each version carries its repository, path, the
 * JSON "name" field as PackageName, and a list of key/value properties.
 */
using System.Text.Json.Serialization;

namespace Mddso.Common.Container.Registry.Models;

[Serializable]
public class ListVersionsResponse {
	public required IEnumerable<PackageVersion> Results { get; init; }
}

[Serializable]
public class PackageVersion {
	public required string Repo { get; init; }
	public required string Path { get; init; }

	[JsonPropertyName("name")]
	public required string PackageName { get; init; }

	public List<Property> Properties { get; init; }

	/// <summary>
	/// VersionName is not required and, unlike the other members, can be set after construction.
	/// </summary>
	public string VersionName { get; set; }
}

[Serializable]
public class Property {
	public required string Key { get; init; }
	public required string Value { get; init; }
}
