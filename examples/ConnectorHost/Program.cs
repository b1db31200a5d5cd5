using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using Grpc.Core;
using Grpc.Net.Client;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Extensions;
using Mddso.Common.Jobs;
using Mddso.Common.Mediator.DiscoverArchive;
using Mddso.Common.Models;
using Mddso.Common.Providers;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using mddso.common.grpc;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;
using MddsoDbContext = Mddso.Common.Data.Contexts.DbContext;

// A connector host as README's "Archive discovery" describes one: it discovers the files of one zip (a URL, or a
// local path it serves itself on loopback) and downloads the first of them back through its own gRPC service.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: ConnectorHost <zip URL or local zip path>");
    return 2;
}

// The advertised gRPC credentials are encrypted with the host's key; a run without one configured makes its own.
if (Environment.GetEnvironmentVariable("MDSSC_CREDENTIALS_KEY") is null)
{
    Environment.SetEnvironmentVariable("MDSSC_CREDENTIALS_KEY", Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
}

var builder = WebApplication.CreateBuilder();
// The example prints its own lines; EF's warnings about the stand-in's mappings (and the history-table probe of a
// first migration) would bury them.
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.EntityFrameworkCore", LogLevel.None);
builder.ConfigureGrpcSlimWebHost();
// A second listener, on loopback only, serves a local zip to the downloader.
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0));
builder.Services.AddPostgresDbServices()
    .AddInProcessEventBus()
    .AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>()
    .AddTransient<ICacheServiceFactory, CacheServiceFactory>()
    .AddSingleton<IStorageEventBusService, StorageEventBusService>()
    .AddSingleton<IEventBusHostedService, ScannedFileManagementService>()
    .AddDiscoverArchiveServices()
    .AddMddsoGrpcServer(GrpcServers.ObjectOperations)
    .AddHttpClients()
    .AddMaintenanceJobs()
    .AddQuartzHostedService()
    .AddSingleton<IManagedAesFactory, ManagedAesFactory>()
    .AddMediatR(c => c.RegisterServicesFromAssemblyContaining<DiscoverArchiveCommandHandler>());
await using var app = builder.Build();

// The scan engine's tables first (the database stand-in makes them), then this library's own migration.
await jalridex.mdss.database.common.ScanEngineSchema.EnsureCreatedAsync();
await using (var context = await app.Services.GetRequiredService<IDbContextFactory<MddsoDbContext>>().CreateDbContextAsync())
{
    await context.Database.MigrateAsync();
}

app.ConfigureGrpcSlimApp(GrpcServers.ObjectOperations);
var localZip = File.Exists(args[0]) ? Path.GetFullPath(args[0]) : null;
// The gRPC listener takes any address, so the zip goes to loopback callers only.
app.MapGet("/archive.zip", (HttpContext http) => localZip != null && IPAddress.IsLoopback(http.Connection.RemoteIpAddress!)
    ? Results.File(localZip, "application/zip") : Results.NotFound());
await app.StartAsync();

var scanId = Guid.NewGuid().ToString();
var url = localZip == null ? args[0] : app.Urls.First(u => u.StartsWith("http://127.0.0.1:")) + "/archive.zip";
DiscoverArchiveCommandResponse response;
try
{
    response = await app.Services.GetRequiredService<ISender>().Send(new DiscoverArchiveCommandRequest
    {
        ScanId = scanId,
        ArchiveType = ArchiveType.Zip,
        DownloadInformation = DownloadHelper.GenerateZipDownloadInformation(url, Path.GetFileName(args[0]), ""),
        DiscoveryData = new DiscoveryData
        {
            StorageMessage = new DiscoveryStorageMessage { Name = "example", StorageType = new StorageTypeMessage(ProtocolType.Archive) },
            ScanMessage = new ScanMessage { Id = scanId, ExecutionId = "1", ScanType = ScanTypeMessage.Instant },
            DiscoveryInformation = new DiscoveryInformation(),
            StorageSpecificDiscoveryData = new NoStorageData()
        }
    });
}
catch (Exception exception)
{
    return await Fail($"Discovery failed: {exception.GetType().Name}: {exception.Message}");
}

if (response.Result != HandlerResponse.ResultType.Success)
{
    return await Fail($"Discovery failed: {response.Result}: {response.ResponseMessage}");
}

// The extracted files are tracked under the scan; removing the scan's resources when the host stops deletes them.
app.Lifetime.ApplicationStopping.Register(() => app.Services.GetRequiredService<IResourceTracker>().Remove(scanId));

foreach (var discovered in response.DiscoveredFiles)
{
    var information = discovered.ObjectInformation;
    Console.WriteLine($"{information.Name}  {information.Size} bytes  sha256 {information.Hash}  {((GrpcDownloadObjectInformation)discovered.DownloadObjectInformation).ObjectPath}");
}

if (response.DiscoveredFiles.Count == 0)
{
    return await Fail("The archive holds no file to download.");
}

// A peer would call the advertised server and port; this one calls the advertised port on loopback.
var first = response.DiscoveredFiles[0];
var download = (GrpcDownloadObjectInformation)first.DownloadObjectInformation;
var port = JsonSerializer.Deserialize<GrpcCredentialsMessage>(download.CredentialsMessage)!.Port;
using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");
using var call = new ObjectOperations.ObjectOperationsClient(channel).Download(new DownloadRequest { ObjectPath = download.ObjectPath });
using var sha256 = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
long length = 0;
await foreach (var chunk in call.ResponseStream.ReadAllAsync())
{
    if (!chunk.IsSuccessful)
    {
        return await Fail($"Download failed: {chunk.ErrorMessage}");
    }

    sha256.AppendData(chunk.ByteBuffer.Span);
    length += chunk.ByteBuffer.Length;
}

var hash = Convert.ToHexStringLower(sha256.GetHashAndReset());
if (length != first.ObjectInformation.Size || hash != first.ObjectInformation.Hash)
{
    return await Fail($"Downloaded {first.ObjectInformation.Name}: {length} bytes, sha256 {hash}: the bytes differ.");
}

Console.WriteLine($"Downloaded {first.ObjectInformation.Name} over gRPC from 127.0.0.1:{port}: {length} bytes, the bytes match.");
await app.StopAsync();
return 0;

async Task<int> Fail(string message)
{
    Console.Error.WriteLine(message);
    await app.StopAsync();
    return 1;
}

internal sealed class NoStorageData : StorageSpecificDiscoveryData;
