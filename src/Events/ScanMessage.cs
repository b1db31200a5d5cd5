/*
 * Describes a scan by id, execution id and type; Priority is the only mutable member and starts at
 * the enum default.
 */
using jalridex.mdcs.common;

namespace Mddso.Common.Events;

[Serializable]
public sealed class ScanMessage
{
    public required string Id { get; init; }
    public required string ExecutionId { get; init; }
    public required ScanTypeMessage ScanType { get; init; }
    public MessagePriority Priority { get; set; }
}
