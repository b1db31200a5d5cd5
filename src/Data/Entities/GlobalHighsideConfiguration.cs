/*
 * Immutable settings record whose push behaviour and enabled flag must both be supplied when it is
 * created.
 */
namespace Mddso.Common.Data.Entities;

public record GlobalHighsideConfiguration
{
	public required PushBehaviour PushBehaviour { get; init; }
	public required bool Enabled { get; init; }
}
