/*
 * Drives the internal file transfer from the library's client through the library's server into a
 * test strategy. The host maps only the InternalFileTransfer server, and the strategy and client
 * are registered in its container. A download comes back as file info followed by a stream of
 * chunks. The first test checks the chunk size the strategy is given and each chunk's sequence
 * number, offset and bytes. The second wraps the client in TracingProxy and checks the activities
 * recorded for one successful and one failing call.
 */
using System.Diagnostics;
using Mddso.Common.Extensions;
using Mddso.Common.Grpc.Client;
using Mddso.Common.Logging;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using mddso.common.grpc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Mddso.Common.Tests.Grpc;

[Collection(GrpcTestHost.Collection)]
public class InternalFileTransferTests
{
    /// <summary>
    /// The chunk size the server is expected to hand the strategy, a 128 KiB base plus the
    /// strategy's ExtraBufferSize: 131072 + 44 = 131116.
    /// </summary>
    private const int ChunkSize = 128 * 1024 + TestStrategy.Extra;

    [Fact]
    public async Task Download_sends_file_info_then_the_strategy_chunks_with_offsets_and_sequence_numbers()
    {
        await using var host = await StartHost();
        var client = host.Services.GetRequiredService<IInternalFileTransferClient>();

        var download = await client.Download(GrpcTestHost.Address, new FileDownloadRequest { TransmissionId = "t1" });
        var chunks = await download.Chunks.ToListAsync();

        Assert.Equal("t1.bundle", download.FileInfo.FileName);
        // The strategy copies its chunkSize argument into FileInfo, so this shows what the server
        // passed it.
        Assert.Equal(ChunkSize, download.FileInfo.ChunkSize);
        // Content is 2 × 131116 + 100 = 262332 bytes, which makes two full chunks and a last one
        // of 100 bytes.
        Assert.Equal([0, 1, 2], chunks.Select(chunk => chunk.Sequence));
        // Each offset is the previous one plus a full chunk: 0, 131116, 262232.
        Assert.Equal([0L, ChunkSize, 2L * ChunkSize], chunks.Select(chunk => chunk.Offset));
        Assert.Equal(TestStrategy.Content, chunks.SelectMany(chunk => chunk.ByteBuffer.ToByteArray()));
    }

    [Fact]
    public async Task Traced_client_hands_results_and_strategy_errors_through_with_one_activity_per_call()
    {
        var stopped = new List<Activity>();
        // Listens only to the source named after the proxied interface, records every activity,
        // and collects each one as it stops.
        using var listener = new ActivityListener
        {
            ShouldListenTo = source => source.Name == $"Mddso.Proxy.{nameof(IInternalFileTransferClient)}",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            ActivityStopped = stopped.Add
        };
        // Registered before the host and proxy exist so no activity is missed; the using disposes
        // it at the end of the test.
        ActivitySource.AddActivityListener(listener);
        await using var host = await StartHost();
        var client = TracingProxy<IInternalFileTransferClient>.Create(
            host.Services.GetRequiredService<IInternalFileTransferClient>(), null, NullLogger.Instance);

        var download = await client.Download(GrpcTestHost.Address, new FileDownloadRequest { TransmissionId = "t2" });
        await download.Chunks.ToListAsync();
        // The strategy's FileNotFoundException is expected to reach the caller as an
        // InvalidOperationException carrying the original message after a fixed prefix.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(
            () => client.Download(GrpcTestHost.Address, new FileDownloadRequest { TransmissionId = TestStrategy.Failing }));

        Assert.Equal("t2.bundle", download.FileInfo.FileName);
        Assert.Equal($"An error occurred during file download: no bundle {TestStrategy.Failing}", error.Message);
        // One activity per call in the order they stopped: the successful call leaves the status
        // Unset and the failing one sets Error.
        Assert.Equal([ActivityStatusCode.Unset, ActivityStatusCode.Error], stopped.Select(activity => activity.Status));
        Assert.All(stopped, activity => Assert.Equal("IInternalFileTransferClient.Download", activity.OperationName));
    }

    /// <summary>
    /// Each test gets a fresh host whose container holds a transient TestStrategy and the
    /// InternalFileTransfer client.
    /// </summary>
    private static Task<GrpcTestHost> StartHost() =>
        GrpcTestHost.Start([GrpcServers.InternalFileTransfer], services => services
            .AddTransient<IFileTransferStrategy, TestStrategy>()
            .AddMddsoGrpcClients(GrpcClients.InternalFileTransfer));

    /// <summary>
    /// The caller's part: serves a fixed content of two full chunks and a short one.
    /// </summary>
    private sealed class TestStrategy : IFileTransferStrategy
    {
        public const int Extra = 44;
        public const string Failing = "failing";
        /// <summary>
        /// The byte cast wraps, so the content repeats 0 to 255 over all 262332 bytes.
        /// </summary>
        public static readonly byte[] Content = Enumerable.Range(0, 2 * ChunkSize + 100).Select(i => (byte)i).ToArray();

        public int ExtraBufferSize => Extra;

        public Task<FileTransferResult> GetFileTransfer(FileDownloadRequest request, int chunkSize, CancellationToken cancellationToken)
        {
            // Throws before any FileInfo is built, so the failing download gets no file info at
            // all.
            if (request.TransmissionId == Failing)
            {
                throw new FileNotFoundException($"no bundle {request.TransmissionId}");
            }

            var fileInfo = new FileInfo
            {
                FileName = $"{request.TransmissionId}.bundle",
                FileSize = Content.Length,
                ChunkSize = chunkSize,
                ChunkCount = (Content.Length + chunkSize - 1) / chunkSize
            };
            // The server reads the chunks from this stream over the shared Content array.
            return Task.FromResult(new FileTransferResult(fileInfo, new MemoryStream(Content)));
        }
    }
}
