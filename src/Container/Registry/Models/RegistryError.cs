/*
 * Immutable error record: required code and message, optional untyped detail object.
 */
namespace Mddso.Common.Container.Registry.Models;

[Serializable]
public sealed record RegistryError
{
    public required string Code { get; init; }

    public required string Message { get; init; }

    public object? Detail { get; init; }
}
