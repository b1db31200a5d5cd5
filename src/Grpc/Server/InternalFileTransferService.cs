/*
 * Streams one file to a gRPC client: a first message carries the file info and later messages
 * carry consecutive byte chunks with their offset and sequence number. The injected strategy opens
 * the transfer (file info plus a readable stream) and adds its own extra buffer size. A static
 * semaphore caps how many downloads run at once across all instances of the service. Failures
 * other than cancellation go to the client as an error message in the stream, not as a gRPC
 * status. The pooled buffer and the semaphore slot are given back in the finally block.
 */
using System;
using System.Buffers;
using System.Threading;
using System.Threading.Tasks;

using Grpc.Core;
using Mddso.Common.Classes;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

namespace Mddso.Common.Grpc.Server;

public class InternalFileTransferService : mddso.common.grpc.InternalFileTransfer.InternalFileTransferBase
{
    private const int StandardBufferSize = 128 * 1024; // 128KB
    /// <summary>
    /// Static, so one limit is shared by every instance; the initial and maximum counts are the
    /// same configured value.
    /// </summary>
    private static readonly SemaphoreSlim FileTransferSemaphore = new(
        CommonEnvironmentVariables.InternalFileTransferConcurrencyLimit,
        CommonEnvironmentVariables.InternalFileTransferConcurrencyLimit);
    private readonly IFileTransferStrategy fileTransferStrategy;

    public InternalFileTransferService(IFileTransferStrategy fileTransferStrategy)
    {
        this.fileTransferStrategy = fileTransferStrategy;
    }

    public override async Task Download(mddso.common.grpc.FileDownloadRequest request, IServerStreamWriter<mddso.common.grpc.FileDownloadResponse> responseStream, ServerCallContext context)
    {
        // Set only after WaitAsync completes, so a wait cancelled before a slot is granted does
        // not release a slot it never took.
        bool semaphoreAcquired = false;
        byte[]? rentedBuffer = null;
        // For example, with an ExtraBufferSize of 0 this is 131072 bytes.
        int bufferSize = StandardBufferSize + fileTransferStrategy.ExtraBufferSize;
        try
        {
            await FileTransferSemaphore.WaitAsync(context.CancellationToken);
            semaphoreAcquired = true;

            // The await using scope ends with the try block, so the transfer is disposed before
            // the catch or finally runs.
            await using var transfer = await fileTransferStrategy.GetFileTransfer(request, bufferSize, context.CancellationToken);

            await responseStream.WriteAsync(new mddso.common.grpc.FileDownloadResponse
            {
                FileInfo = transfer.FileInfo
            });

            var stream = transfer.Stream;

            // Rent may return a larger array, so every read and copy below is limited to
            // bufferSize, not rentedBuffer.Length.
            rentedBuffer = ArrayPool<byte>.Shared.Rent(bufferSize);
            long offset = 0;
            int sequence = 0;
            // With throwOnEndOfStream false, this fills the whole buffer unless the stream ends
            // first, so every chunk but the last is full size; it returns 0 at end of stream.
            int bytesRead = await stream.ReadAtLeastAsync(rentedBuffer.AsMemory(0, bufferSize), bufferSize, false, context.CancellationToken);

            // Cancellation stops the loop quietly between chunks. With a 131072-byte buffer, chunk
            // offsets run 0, 131072, 262144, and sequence numbers run 0, 1, 2.
            while (bytesRead > 0 && !context.CancellationToken.IsCancellationRequested)
            {
                await responseStream.WriteAsync(new mddso.common.grpc.FileDownloadResponse
                {
                    Chunk = new mddso.common.grpc.DownloadChunk
                    {
                        ByteBuffer = Google.Protobuf.ByteString.CopyFrom(rentedBuffer, 0, bytesRead),
                        Offset = offset,
                        Sequence = sequence++
                    }
                });
                offset += bytesRead;
                bytesRead = await stream.ReadAtLeastAsync(rentedBuffer.AsMemory(0, bufferSize), bufferSize, false, context.CancellationToken);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            await responseStream.WriteAsync(new mddso.common.grpc.FileDownloadResponse
            {
                Error = new mddso.common.grpc.ErrorPayload
                {
                    ErrorMessage = $"An error occurred during file download: {ex.Message}"
                }
            });
        }
        finally
        {
            if (rentedBuffer is not null)
            {
                ArrayPool<byte>.Shared.Return(rentedBuffer);
            }
            if (semaphoreAcquired)
            {
                FileTransferSemaphore.Release();
            }
        }
    }
}
