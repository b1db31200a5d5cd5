/*
 * Exception for manifest failures that keeps registry errors in Details, empty rather than null
 * when none are given.
 */
namespace Mddso.Common.Container.Registry.Models;

public sealed class ManifestException : Exception {
	public ManifestException(string message, IEnumerable<RegistryError> details = null) : base(message) {
		Details = details ?? [];
	}

	public IEnumerable<RegistryError> Details { get; }
}
