using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Mddso.Common.Extensions;
using Mddso.Common.Providers;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Common.Tests.Grpc;
using mddso.common.grpc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Mddso.Common.Tests.CrossDomain;

/// <summary>
/// One process as both sides: the lowside's InternalFileTransfer server on loopback and the highside's
/// cross-domain services, registered as a host registers them, over the test database.
/// </summary>
internal static class CrossDomainHost
{
    public static async Task<GrpcTestHost> Start(Transfers transfers)
    {
        await TestDatabase.EnsureReadyAsync();
        return await GrpcTestHost.Start([GrpcServers.InternalFileTransfer], services => services
            .AddPostgresDbServices()
            .AddCrossDomainServices<FramingStrategy>()
            .AddCrossDomainBundleUploader<RecordingImport>()
            .AddMddsoGrpcClients(GrpcClients.InternalFileTransfer)
            .AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(CrossDomainServiceRegistrations).Assembly))
            .AddSingleton(transfers)
            .AddSingleton<ILoggerProvider>(transfers));
    }
}

/// <summary>
/// What the test parts saw: the bundles served and imported, and the warnings and errors the
/// library logged.
/// </summary>
internal sealed class Transfers : ILoggerProvider, ILogger
{
    public ConcurrentBag<string> Served { get; } = [];
    public ConcurrentDictionary<string, byte[]> Imported { get; } = new();
    public ConcurrentQueue<string> Logged { get; } = new();

    public ILogger CreateLogger(string categoryName) =>
        categoryName.StartsWith("Mddso.Common.", StringComparison.Ordinal) ? this : NullLogger.Instance;
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Warning;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (IsEnabled(logLevel))
        {
            Logged.Enqueue(formatter(state, exception));
        }
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// The caller's lowside part, framed as InternalFileReconstructor reads it. The server reads chunks
/// of 128 KiB + ExtraBufferSize bytes, so each frame is exactly one such chunk (the last may be
/// shorter): a 12-byte header (here the sequence number and the payload length; the reconstructor
/// skips it), the SHA-256 of the payload, then up to 128 KiB of payload.
/// </summary>
internal sealed class FramingStrategy(Transfers transfers) : IFileTransferStrategy
{
    public const string Tampered = "tampered";
    private const int HeaderSize = 12;
    public static readonly byte[] Bundle = RandomNumberGenerator.GetBytes(2 * 128 * 1024 + 100);

    public int ExtraBufferSize => HeaderSize + SHA256.HashSizeInBytes;

    public Task<FileTransferResult> GetFileTransfer(FileDownloadRequest request, int chunkSize, CancellationToken cancellationToken)
    {
        var bundle = request.RepositoryBundleDownloadRequest;
        transfers.Served.Add(bundle.TransmissionId);
        var payloads = Bundle.Chunk(chunkSize - ExtraBufferSize).ToArray();
        var frames = new MemoryStream();
        for (var sequence = 0; sequence < payloads.Length; sequence++)
        {
            var header = new byte[HeaderSize];
            BinaryPrimitives.WriteInt64BigEndian(header, sequence);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(8), payloads[sequence].Length);
            frames.Write(header);
            frames.Write(SHA256.HashData(payloads[sequence]));
            if (bundle.Reference == Tampered && sequence == 1)
            {
                payloads[sequence][0] ^= 0xFF;
            }
            frames.Write(payloads[sequence]);
        }

        frames.Position = 0;
        var fileInfo = new FileInfo
        {
            FileName = $"{bundle.RepositoryId}.bundle",
            FileSize = Bundle.Length,
            ChunkSize = chunkSize,
            ChunkCount = payloads.Length
        };
        return Task.FromResult(new FileTransferResult(fileInfo, frames));
    }
}

/// <summary>
/// The caller's import: keeps the rebuilt bundle's bytes (its folder is removed afterwards).
/// </summary>
internal sealed class RecordingImport(Transfers transfers) : IBundleImportStrategy
{
    public async Task Import(CrossDomainBundleContext context, CancellationToken cancellationToken) =>
        transfers.Imported[context.LogContext.TransmissionId] = await File.ReadAllBytesAsync(context.BundlePath, cancellationToken);
}
