/*
 * Downloads one file from a peer's InternalFileTransfer service over a gRPC server stream.
 * Download opens a channel and a call, reads the first message, which must be the file info, and
 * returns that info with a lazy chunk sequence. ReadChunks then owns the channel and call and
 * disposes them when enumeration ends. Error payloads become exceptions in both places.
 */
using System.Runtime.CompilerServices;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using mddso.common.grpc;

namespace Mddso.Common.Grpc.Client;

public sealed class InternalFileTransferClient : IInternalFileTransferClient
{
    private readonly ILogger<InternalFileTransferClient> _logger;

    public InternalFileTransferClient(ILogger<InternalFileTransferClient> logger)
    {
        _logger = logger;
    }

    public async Task<InternalFileDownloadStream> Download(string serviceAddress, FileDownloadRequest request, CancellationToken cancellationToken = default)
    {
        // Each download gets its own channel, since the peer changes from bundle to bundle; the
        // channel and the call stay open until the chunks have been read.
        var channel = GrpcChannel.ForAddress(serviceAddress);
        var call = new InternalFileTransfer.InternalFileTransferClient(channel).Download(request, cancellationToken: cancellationToken);
        try
        {
            // An empty stream means the server sent no file info, so the download cannot start.
            if (!await call.ResponseStream.MoveNext(cancellationToken))
            {
                throw new InvalidOperationException($"The download from {serviceAddress} ended before its file info.");
            }

            var first = call.ResponseStream.Current;
            // Any other first payload, error payloads included, is turned into an exception here.
            if (first.PayloadCase != FileDownloadResponse.PayloadOneofCase.FileInfo)
            {
                throw ToException(first);
            }

            _logger.LogInformation("Receiving {FileName} ({FileSize} bytes) from {ServiceAddress}",
                first.FileInfo.FileName, first.FileInfo.FileSize, serviceAddress);

            // From here on the channel and the call belong to the returned stream, so this method
            // does not dispose them.
            return new InternalFileDownloadStream { FileInfo = first.FileInfo, Chunks = ReadChunks(channel, call) };
        }
        catch
        {
            // Once the stream has not been handed out, nothing else would dispose the call and the
            // channel, so they are released here before the rethrow.
            call.Dispose();
            channel.Dispose();
            throw;
        }
    }

    /// <summary>
    /// An async iterator: none of its body runs, and neither using block is entered, until the
    /// caller starts enumerating Chunks.
    /// </summary>
    private static async IAsyncEnumerable<DownloadChunk> ReadChunks(
        GrpcChannel channel,
        AsyncServerStreamingCall<FileDownloadResponse> call,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using (channel)
        using (call)
        {
            await foreach (var response in call.ResponseStream.ReadAllAsync(cancellationToken))
            {
                // A stream that switches to an error or file info payload ends with an exception;
                // leaving the using blocks then disposes the call and the channel.
                if (response.PayloadCase != FileDownloadResponse.PayloadOneofCase.Chunk)
                {
                    throw ToException(response);
                }

                yield return response.Chunk;
            }
        }
    }

    /// <summary>
    /// The server reports a failure as an ErrorPayload and then ends the call normally, so the
    /// client has to turn it into an exception itself.
    /// </summary>
    private static InvalidOperationException ToException(FileDownloadResponse response) =>
        new(response.PayloadCase == FileDownloadResponse.PayloadOneofCase.Error
            ? response.Error.ErrorMessage
            : $"Unexpected {response.PayloadCase} message in the download.");
}
