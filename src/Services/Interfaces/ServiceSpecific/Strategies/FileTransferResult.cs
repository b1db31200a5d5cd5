/*
 * Pairs a gRPC file description with its content stream. Disposing it disposes the stream first
 * and then runs the optional callback, so extra cleanup can follow the stream's release.
 */
using FileInfo = mddso.common.grpc.FileInfo;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

public sealed class FileTransferResult(FileInfo fileInfo, Stream stream, Func<Task>? onDisposeAsync = null)
    : IAsyncDisposable
{
    private readonly Func<Task>? _onDisposeAsync = onDisposeAsync;

    public FileInfo FileInfo { get; } = fileInfo;
    public Stream Stream { get; } = stream;

    public async ValueTask DisposeAsync()
    {
        // If disposing the stream throws, the callback is not run.
        await Stream.DisposeAsync();
        if (_onDisposeAsync is not null)
        {
            await _onDisposeAsync();
        }
    }
}
