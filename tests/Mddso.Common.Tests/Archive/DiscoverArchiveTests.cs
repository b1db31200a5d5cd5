/*
 * Runs archive discovery end to end inside a real web host. The host serves zip files over HTTP
 * and the extracted files over gRPC. Discover sends a DiscoverArchiveCommandRequest through
 * MediatR's ISender, aimed at a URL on the host's own HTTP port, so the handler downloads the zip
 * from the process it runs in. The tests then check the discovery events in the response. xUnit
 * builds a new instance for each test, so InitializeAsync starts a fresh host before every test
 * and DisposeAsync stops it afterwards.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Grpc.Core;
using Grpc.Net.Client;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Classes;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Extensions;
using Mddso.Common.Mediator;
using Mddso.Common.Mediator.DiscoverArchive;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Tests.Grpc;
using mddso.common.grpc;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Tests.Archive;

/// <summary>
/// A host as a service builds one for archive discovery: the zip is served over HTTP on one port of the host
/// and the extracted files over gRPC on the MDSSC_GRPC_PORT, both reached on 127.0.0.1.
/// </summary>
[Collection(GrpcTestHost.Collection)]
public sealed class DiscoverArchiveTests : IAsyncLifetime
{
    private static readonly byte[] Readme = "read me"u8.ToArray();
    /// <summary>
    /// Tool is 200 KiB of random bytes made once per process, so its digest has to be computed by
    /// Sha256 rather than written out. Its content also differs from Readme's, which lets the clash
    /// test tell the two staged files apart.
    /// </summary>
    private static readonly byte[] Tool = RandomNumberGenerator.GetBytes(200 * 1024);

    /// <summary>
    /// The HTTP port is picked freshly for each instance. The gRPC port is the fixed
    /// CommonEnvironmentVariables.GrpcHttpPort.
    /// </summary>
    private readonly int _httpPort = TestEnvironment.FreeLoopbackPort();
    private WebApplication _app = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        builder.ConfigureGrpcSlimWebHost(_httpPort);
        // This waits for the test database, then registers the same services as the shared
        // container. This host's container can therefore resolve the ISender, IDnsResolver and
        // IResourceTracker used below.
        await builder.Services.AddArchiveDiscoveryAsync();
        _app = builder.Build();
        // This maps the ObjectOperations gRPC service that the first test downloads through.
        _app.ConfigureGrpcSlimApp(GrpcServers.ObjectOperations);
        // bundle.zip holds a root file, an empty directory entry "bin/" and a file under it. Only
        // two events are expected, so the directory entry yields none.
        _app.MapGet("/bundle.zip", () => Results.File(Zip(("README", Readme), ("bin/", []), ("bin/tool.exe", Tool)), "application/zip", "bundle.zip"));
        // These two names are chosen so that flattening the path separator gives the same name for
        // both.
        _app.MapGet("/clash.zip", () => Results.File(Zip(("docs/a.txt", Readme), ("docs_a.txt", Tool)), "application/zip", "clash.zip"));
        // The bytes are not a zip, so the HTTP download succeeds and the failure comes only from
        // reading the archive.
        _app.MapGet("/corrupt.zip", () => Results.File("not a zip at all"u8.ToArray(), "application/zip"));
        await _app.StartAsync();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    [Fact]
    public async Task Each_file_of_the_archive_is_extracted_hashed_and_advertised_for_download_from_this_host()
    {
        var scanId = Guid.NewGuid().ToString();

        var response = await Discover(scanId, "bundle.zip");

        // The order of the events is not asserted, so they are sorted by name. "README" sorts
        // before "tool.exe", which is why events[1] below is the tool.
        var events = response.DiscoveredFiles.OrderBy(e => e.ObjectInformation.Name).ToList();
        Assert.Equal(["README", "tool.exe"], events.Select(e => e.ObjectInformation.Name));
        Assert.Equal(["/README", "bin/tool.exe"], events.Select(e => e.ObjectInformation.Path));
        // Each hash is lowercase hex SHA-256 of the entry's bytes.
        Assert.Equal([Sha256(Readme), Sha256(Tool)], events.Select(e => e.ObjectInformation.Hash));
        // This is the address the host advertises to peers. The source message and the credentials
        // must both name it.
        var serviceAddress = _app.Services.GetRequiredService<IDnsResolver>().ServiceAddress;
        foreach (var discovered in events)
        {
            Assert.Equal(scanId, discovered.ScanId);
            var download = Assert.IsType<GrpcDownloadObjectInformation>(discovered.DownloadObjectInformation);
            Assert.Equal(DownloadProtocol.Grpc, download.Protocol);
            // Files are staged under ObjectDataRoot and already exist on disk when the event is
            // returned, before any download.
            Assert.StartsWith(TestEnvironment.ObjectDataRoot, download.ObjectPath);
            Assert.True(File.Exists(download.ObjectPath));
            Assert.Equal(new GrpcSourceMessage("", serviceAddress), JsonSerializer.Deserialize<GrpcSourceMessage>(download.SourceMessage));
            var credentials = JsonSerializer.Deserialize<GrpcCredentialsMessage>(download.CredentialsMessage)!;
            // The port is carried as a string and matches the port the download below dials.
            Assert.Equal((serviceAddress, CommonEnvironmentVariables.GrpcHttpPort.ToString()), (credentials.Server, credentials.Port));
            Assert.Equal(StorageProtocolType.Local,
                download.DownloadObjectConfiguration.Deserialize<GrpcDownloadObjectConfiguration>()!.Protocol);
        }

        // A peer downloads the file at the advertised port and path (here on loopback).
        var tool = (GrpcDownloadObjectInformation)events[1].DownloadObjectInformation;
        // The channel uses plain http, so the gRPC endpoint must accept HTTP/2 without TLS on that
        // port.
        using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{CommonEnvironmentVariables.GrpcHttpPort}");
        using var call = new ObjectOperations.ObjectOperationsClient(channel).Download(new DownloadRequest { ObjectPath = tool.ObjectPath });
        var chunks = await call.ResponseStream.ReadAllAsync().ToListAsync();
        // The streamed chunks, concatenated in order, must reproduce Tool byte for byte.
        Assert.Equal(Tool, chunks.SelectMany(chunk => chunk.ByteBuffer.ToByteArray()));

        // The extraction folder is tracked under the scan, so deleting the scan's files removes it.
        await _app.Services.GetRequiredService<IResourceTracker>().Remove(scanId);
        Assert.False(Directory.Exists(Path.GetDirectoryName(tool.ObjectPath)));
    }

    [Fact]
    public async Task Entries_whose_paths_flatten_to_the_same_name_are_staged_apart()
    {
        var response = await Discover(Guid.NewGuid().ToString(), "clash.zip");

        // Sorting is ordinal, and names are taken as in the first test ("a.txt" and "docs_a.txt").
        // 'a' sorts before 'd', so the Readme entry comes first.
        var paths = response.DiscoveredFiles.OrderBy(e => e.ObjectInformation.Name, StringComparer.Ordinal)
            .Select(e => ((GrpcDownloadObjectInformation)e.DownloadObjectInformation).ObjectPath);
        // Reading both files back proves that neither overwrote the other. If they shared one
        // path, both reads would return the same bytes.
        Assert.Equal([Readme, Tool], paths.Select(File.ReadAllBytes));
    }

    [Fact]
    public async Task Discovery_fails_for_a_url_that_answers_404_and_for_a_corrupt_zip()
    {
        // No route is mapped for missing.zip, so the host answers 404. The resulting
        // HttpRequestException surfaces through Send.
        await Assert.ThrowsAsync<HttpRequestException>(() => Discover(Guid.NewGuid().ToString(), "missing.zip"));
        await Assert.ThrowsAsync<ArchiveException>(() => Discover(Guid.NewGuid().ToString(), "corrupt.zip"));
    }

    /// <summary>
    /// The mapped endpoints take no authorization, so the bearer value does not matter. The scan id
    /// is mirrored into the ScanMessage.
    /// </summary>
    private Task<DiscoverArchiveCommandResponse> Discover(string scanId, string fileName) =>
        _app.Services.GetRequiredService<ISender>().Send(new DiscoverArchiveCommandRequest
        {
            ScanId = scanId,
            ArchiveType = ArchiveType.Zip,
            DownloadInformation = DownloadHelper.GenerateZipDownloadInformation($"http://127.0.0.1:{_httpPort}/{fileName}", fileName, "Bearer token"),
            DiscoveryData = new DiscoveryData
            {
                StorageMessage = new DiscoveryStorageMessage { Name = "archives", StorageType = new StorageTypeMessage(ProtocolType.Archive) },
                ScanMessage = new ScanMessage { Id = scanId, ExecutionId = "1", ScanType = ScanTypeMessage.Instant },
                DiscoveryInformation = new DiscoveryInformation(),
                StorageSpecificDiscoveryData = new NoStorageData()
            }
        });

    /// <summary>
    /// A name ending in '/' with empty content becomes a directory entry.
    /// </summary>
    private static byte[] Zip(params (string Name, byte[] Content)[] entries)
    {
        using var buffer = new MemoryStream();
        // The archive must be disposed before buffer.ToArray, because ZipArchive writes its
        // central directory on dispose. That is why it sits in an inner using block.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            foreach (var (name, content) in entries)
            {
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(content);
            }
        }

        return buffer.ToArray();
    }

    /// <summary>
    /// The output is lowercase hex, the form in which discovered hashes are compared.
    /// </summary>
    private static string Sha256(byte[] content) => Convert.ToHexStringLower(SHA256.HashData(content));

    /// <summary>
    /// A subtype with no members, used to fill StorageSpecificDiscoveryData in Discover.
    /// </summary>
    private sealed class NoStorageData : StorageSpecificDiscoveryData;
}
