/*
 * Immutable value carrying a connection's required identifier and category, plus a repository
 * count that defaults to zero.
 */
namespace Mddso.Common.Telemetry
{
    /// <summary>
    /// Represents telemetry data.
    /// </summary>
    public sealed record ConnectionInventory
    {
        public required string ConnectionId { get; init; }
        public required string Category { get; init; }
        public int RepositoryCount { get; init; }
    }
}
