/*
 * Carries a registry's tag listing for an image name as an RPC response, built either from JSON or
 * through ISerializable. The JSON constructor throws on a blank name or null tags. The
 * serialization constructor records those problems as RegistryError entries and marks the result
 * as an error. GetObjectData writes the five keys that the serialization constructor reads back.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Container.Registry.Models;

public sealed class ListTagsRegistryResponseException(string message) : Exception(message);

[Serializable]
public sealed class ListTagsRegistryResponse : RpcResponse, ISerializable {
	public const string LatestTagName = "latest";

	public string Name { get; private set; }
	public IEnumerable<string> Tags { get; private set; }
	public IEnumerable<string> HeaderLinks { get; private set; }
	public IEnumerable<RegistryError> Errors { get; private set; }
	public uint TotalTags { get; private set; }

	[JsonConstructor]
	public ListTagsRegistryResponse(string name, IEnumerable<string> tags, IEnumerable<string> headerLinks = null,
		uint totalTags = 0,
		IEnumerable<RegistryError> errors = null) {
		// Whitespace-only names are rejected as well. Errors defaults to an empty sequence, while
		// a null headerLinks stays null.
		if (string.IsNullOrWhiteSpace(name))
			throw new ListTagsRegistryResponseException("Name cannot be null or empty.");
		Name = name;

		Tags = tags ?? throw new ListTagsRegistryResponseException("Tags cannot be null.");
		HeaderLinks = headerLinks;
		TotalTags = totalTags;
		Errors = errors ?? [];
	}

	/// <summary>
	/// Blocks parameterless construction so that no instance exists without a validated name and
	/// tags.
	/// </summary>
	private ListTagsRegistryResponse() {
		throw new ListTagsRegistryResponseException(
			$"{nameof(ListTagsRegistryResponse)} was instantiated without proper initialization.");
	}

	private ListTagsRegistryResponse(SerializationInfo info, StreamingContext context) {
		Name = info.GetString("Name");
		Tags = (IEnumerable<string>)info.GetValue("Tags", typeof(IEnumerable<string>));
		HeaderLinks = (IEnumerable<string>)info.GetValue("HeaderLinks", typeof(IEnumerable<string>));
		Errors = (IEnumerable<RegistryError>)info.GetValue("Errors", typeof(IEnumerable<RegistryError>));
		TotalTags = (uint)info.GetValue("TotalTags", typeof(uint));

		// Copies the deserialized errors into a new list so that validation failures can be
		// appended. For example, an empty tag list plus one stored error gives two errors.
		var errors = new List<RegistryError>(Errors ?? []);

		if (string.IsNullOrWhiteSpace(Name))
			errors.Add(new RegistryError { Code = "400", Message = "Empty Name was returned!", Detail = null });

		if (Tags is null || !Tags.Any())
			errors.Add(new RegistryError { Code = "404", Message = "No tags were found!", Detail = null });

		// When no problem is found, Errors keeps exactly what was read, which may be null, and
		// Result is left untouched.
		if (errors.Count == 0) return;

		Errors = errors;

		Result = ResultType.Error;
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("Name", Name);
		info.AddValue("Tags", Tags, typeof(IEnumerable<string>));
		info.AddValue("HeaderLinks", HeaderLinks, typeof(IEnumerable<string>));
		info.AddValue("Errors", Errors, typeof(IEnumerable<RegistryError>));
		info.AddValue("TotalTags", TotalTags);
	}
}
