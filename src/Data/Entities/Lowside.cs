/*
 * Immutable records: one reports a transfer's step, status, sizes and chunk progress, and the
 * other holds the highside address, authorization token and enabled flag.
 */
namespace Mddso.Common.Data.Entities;

public record CrossDomainTransferStatus
{
	public required CrossDomainLogStep Step { get; init; }
	public CrossDomainLogStatus StepStatus { get; init; }
	public required long ChunkSize { get; init; }
	public required long Size { get; init; }
	public required long ChunksTotal { get; init; }
	public required long ChunksDone { get; init; }
	/// <summary>
	/// These clone counters and Error default to zero and null, so initializers may omit them, as
	/// with StepStatus.
	/// </summary>
	public long CloneBytesDone { get; init; } = 0;
	public long CloneBytesTotal { get; init; } = 0;
	public string? Error { get; init; } = null;
}

public record GlobalLowsideConfiguration
{
	public required string HighsideAddress { get; init; }
	public required string AuthorizationToken { get; init; }
	public required bool Enabled { get; init; }
}
