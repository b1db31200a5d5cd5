/*
 * Exercises the object download server end to end: each test starts a host mapping only the
 * servers it names and opens a client on the host's channel. Download reads a whole response
 * stream into a list. The tests then check three things: that a file under the object data root
 * comes back whole, that each bad path gets a single unsuccessful response with its own message,
 * and that a service the host did not map answers Unimplemented.
 */
using Grpc.Core;
using Mddso.Common.Extensions;
using mddso.common.grpc;

namespace Mddso.Common.Tests.Grpc;

[Collection(GrpcTestHost.Collection)]
public class GrpcServerTests
{
    [Fact]
    public async Task Object_download_streams_a_file_under_the_data_root_whole_and_in_order()
    {
        var path = Path.Combine(TestEnvironment.ObjectDataRoot, $"{Guid.NewGuid():N}.bin");
        // The test expects exactly three responses for this size, so changing it or the server's
        // chunk size changes that count.
        var content = new byte[300 * 1024];
        Random.Shared.NextBytes(content);
        await File.WriteAllBytesAsync(path, content);
        await using var host = await GrpcTestHost.Start([GrpcServers.ObjectOperations]);

        var responses = await Download(host, path);

        Assert.Equal(3, responses.Count);
        Assert.All(responses, response => Assert.True(response.IsSuccessful));
        // Joining every buffer in arrival order must equal the written bytes, so a chunk that is
        // reordered, dropped or repeated fails here.
        Assert.Equal(content, responses.SelectMany(response => response.ByteBuffer.ToByteArray()));
        // Runs only after every assertion passes, so a failed run leaves its file under the data
        // root.
        File.Delete(path);
    }

    [Fact]
    public async Task Object_download_refuses_a_path_outside_the_root_a_missing_file_and_a_missing_folder()
    {
        var root = TestEnvironment.ObjectDataRoot;
        await using var host = await GrpcTestHost.Start([GrpcServers.ObjectOperations]);

        // A sibling whose name starts with the root's name is outside it too.
        await AssertRefused(host, Path.Combine(root, "..", Path.GetFileName(root) + "2", "x.bin"), "Invalid object path");
        // A path inside the root whose file is absent gets "File not found".
        await AssertRefused(host, Path.Combine(root, "missing.bin"), "File not found");
        // A path whose parent folder is absent gets its own message instead of "File not found".
        await AssertRefused(host, Path.Combine(root, "missing", "x.bin"), "Archive extraction folder not found");
    }

    [Fact]
    public async Task Only_the_servers_named_are_mapped()
    {
        await using var host = await GrpcTestHost.Start([GrpcServers.ObjectOperations]);
        // Only ObjectOperations is mapped, so this InternalFileTransfer call has no handler;
        // creating the call does not fail, and the error only surfaces on the first MoveNext.
        using var call = new InternalFileTransfer.InternalFileTransferClient(host.Channel).Download(new FileDownloadRequest());

        var error = await Assert.ThrowsAsync<RpcException>(() => call.ResponseStream.MoveNext());

        Assert.Equal(StatusCode.Unimplemented, error.StatusCode);
    }

    private static async Task AssertRefused(GrpcTestHost host, string path, string errorMessage)
    {
        // Assert.Single requires a refusal to be one response with no data chunks after it.
        var response = Assert.Single(await Download(host, path));
        Assert.False(response.IsSuccessful);
        Assert.Equal(errorMessage, response.ErrorMessage);
    }

    private static async Task<List<DownloadResponse>> Download(GrpcTestHost host, string path)
    {
        // ReadAllAsync with ToListAsync buffers the whole stream before returning, and the call is
        // disposed after it is read.
        using var call = new ObjectOperations.ObjectOperationsClient(host.Channel).Download(new DownloadRequest { ObjectPath = path });
        return await call.ResponseStream.ReadAllAsync().ToListAsync();
    }
}
