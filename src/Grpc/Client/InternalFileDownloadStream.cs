using mddso.common.grpc;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Mddso.Common.Grpc.Client;

/// <summary>
/// One incoming download. Chunks can be read once; reading them to the end closes the call.
/// </summary>
public sealed class InternalFileDownloadStream
{
    public required FileInfo FileInfo { get; init; }
    public required IAsyncEnumerable<DownloadChunk> Chunks { get; init; }
}
