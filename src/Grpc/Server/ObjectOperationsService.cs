/*
 * Serves a gRPC server-streaming download of one file that must lie under a configured data root.
 * Each call takes a slot from a static semaphore shared by every instance, capping concurrent
 * downloads at 100, and rents a pooled buffer. The requested path goes through a chain of checks:
 * a root is configured, the path canonicalizes, it lies inside the root, and any link it names
 * ends inside the root. The file is then streamed as successful responses of up to 128 KB each.
 * Failures are answered in-band with one response carrying IsSuccessful false and a fixed message
 * rather than the exception text.
 */
using System.Buffers;
using System.IO;
using System.Threading;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using mddso.common.grpc;

namespace Mddso.Common.Grpc.Server;

internal class ObjectOperationsService: ObjectOperations.ObjectOperationsBase
{
    #region Constants
    private const int BufferSize = 128 * 1024; // 128KB
    private const int MaxConcurrentDownloads = 100;

    private const string InvalidObjectPathMessage = "Invalid object path";
    private const string FileNotFoundMessage = "File not found";
    private const string ArchiveFolderNotFoundMessage = "Archive extraction folder not found";
    private const string DownloadFailedMessage = "Download failed";
    private static readonly SemaphoreSlim DownloadSemaphore = new(MaxConcurrentDownloads, MaxConcurrentDownloads);
    #endregion
    
    #region Constructor
    private ILogger<ObjectOperationsService> _logger;
    
    public ObjectOperationsService(ILogger<ObjectOperationsService> logger)
    {
        _logger = logger;
    }
    #endregion
    
    #region Public Methods
    
    public override async Task Download(DownloadRequest request, IServerStreamWriter<DownloadResponse> responseStream,
        ServerCallContext context)
    {
        // Acquired before the try, so a cancellation while waiting throws without reaching the
        // finally and never releases a slot it did not take.
        await DownloadSemaphore.WaitAsync(context.CancellationToken);
        
        long bytesSent = 0;
        var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);

        // ReSharper disable once TooWideLocalVariableScope
        var resolvedPath = string.Empty;
        
        try
        {
            if (!TryResolveJailedPath(request.ObjectPath, out resolvedPath))
            {
                await responseStream.WriteAsync(new DownloadResponse
                {
                    ErrorMessage = InvalidObjectPathMessage,
                    IsSuccessful = false
                }, context.CancellationToken);

                return;
            }

            _logger.LogDebug("Starting download of file {FilePath}", resolvedPath);
            await using var fileStream = OpenRead(resolvedPath);
            // Cancellation between reads ends the loop quietly and falls through to the
            // partial-transfer warning, while cancellation inside a read or write throws to the
            // general catch.
            while (!context.CancellationToken.IsCancellationRequested)
            {
                // Rent may hand back a larger array, so the slice caps each chunk at BufferSize.
                var read = await fileStream.ReadAsync(buffer.AsMemory(0, BufferSize), context.CancellationToken);
                _logger.LogDebug("Read {BytesRead} bytes from file {FilePath}", read, resolvedPath);

                if (read == 0)
                {
                    break;
                }

                await responseStream.WriteAsync(new DownloadResponse
                {
                    ByteBuffer = ByteString.CopyFrom(buffer, 0, read),
                    IsSuccessful = true
                }, context.CancellationToken);

                bytesSent += read;
            }

            // For a 307200-byte file the loop sends 131072, 131072 and 45056 bytes, totalling the
            // length and taking the completion branch.
            if (bytesSent == fileStream.Length)
            {
                _logger.LogDebug("Completed download of file {FilePath}, total bytes sent: {TotalBytes}", resolvedPath, bytesSent);
            }
            else
            {
                _logger.LogWarning(
                    "Download of file {FilePath} was cancelled after sending {TotalBytes} bytes out of {FileSize}",
                    resolvedPath, bytesSent, fileStream.Length);
            }
        }
        catch (DirectoryNotFoundException ex)
        {
            // GetDirectoryName returns null for a root path, so the full path is logged instead.
            var directoryPath = Path.GetDirectoryName(resolvedPath) ?? resolvedPath;
            _logger.LogError(ex, "Archive extraction folder not found: {FilePath}", directoryPath);

            await responseStream.WriteAsync(new DownloadResponse
            {
                ErrorMessage = ArchiveFolderNotFoundMessage,
                IsSuccessful = false
            });
        }
        catch (FileNotFoundException ex)
        {
            _logger.LogError(ex, "File not found: {FilePath}", resolvedPath);

            await responseStream.WriteAsync(new DownloadResponse
            {
                ErrorMessage = FileNotFoundMessage,
                IsSuccessful = false
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while downloading file {FilePath}: {ErrorMessage}", resolvedPath, ex.Message);

            if (bytesSent > 0)
            {
                _logger.LogWarning("Download of file {FilePath} failed after sending {TotalBytes} bytes", resolvedPath, bytesSent);
            }
            
            await responseStream.WriteAsync(new DownloadResponse
            {
                ErrorMessage = DownloadFailedMessage,
                IsSuccessful = false
            });
        }
        finally
        {
            // The finally also runs after the early return for an invalid path, so every call that
            // acquired a slot releases it and returns the buffer.
            ArrayPool<byte>.Shared.Return(buffer);
            DownloadSemaphore.Release();
        }
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Internal and virtual so a subclass can supply another stream. BufferSize also sizes
    /// FileStream's own buffer, useAsync requests asynchronous I/O, and FileShare.Read lets other
    /// readers open the file at the same time.
    /// </summary>
    internal virtual Stream OpenRead(string path) =>
        new FileStream(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            BufferSize,
            useAsync: true);
    
    /// <summary>
    /// Resolves the requested object path against the configured data root and rejects anything that escapes it.
    /// </summary>
    /// <param name="requestedPath">Path supplied by the client.</param>
    /// <param name="resolvedPath">Canonical path when validation passes.</param>
    /// <returns>True when the request stays inside the jail; otherwise false.</returns>
    private bool TryResolveJailedPath(string requestedPath, out string resolvedPath)
    {
        resolvedPath = string.Empty;

        // The checks short-circuit in order, so the filesystem-touching link check runs only for
        // paths that already passed the string checks.
        if (TryGetDataRoot(out var root) &&
            TryCanonicalize(requestedPath, out var canonical) &&
            IsInsideRoot(canonical, root) &&
            IsSafeFromReparse(canonical, root))
        {
            resolvedPath = canonical;
            return true;
        }

        return false;
    }

    private bool TryGetDataRoot(out string root)
    {
        var dataRoot = Mddso.Common.Classes.CommonEnvironmentVariables.ObjectDataRoot;
        // A whitespace-only value counts as unconfigured and rejects every request.
        if (string.IsNullOrWhiteSpace(dataRoot))
        {
            _logger.LogWarning("Rejecting object download: MDSSC_OBJECT_DATA_ROOT is not configured");
            root = string.Empty;
            return false;
        }

        root = dataRoot;
        return true;
    }

    private bool TryCanonicalize(string requested, out string canonical)
    {
        canonical = string.Empty;

        if (string.IsNullOrWhiteSpace(requested))
        {
            _logger.LogWarning("Rejecting object download: requested path is empty");
            return false;
        }

        _logger.LogDebug("Normalizing object download path: {RequestedPath}", requested);
        try
        {
            // GetFullPath collapses "." and ".." and anchors relative paths at the process's
            // current directory, so "/mnt/data/a/../../etc/x" becomes "/etc/x" and then fails
            // IsInsideRoot.
            canonical = Path.GetFullPath(requested);
        }
        catch (Exception exception) when (exception is ArgumentException
                                              or NotSupportedException
                                              or PathTooLongException)
        {
            _logger.LogWarning(exception, "Rejecting object download: request path could not be canonicalized");
            return false;
        }

        _logger.LogDebug("Normalized object download path: {RequestedPath} -> {CanonicalPath}", requested, canonical);
        return true;
    }

    private bool IsInsideRoot(string canonical, string root)
    {
        // Requiring the root's separator prevents the adjacent sibling directory /mnt/data2 from passing a check
        // whose root is /mnt/data.
        var rootWithSeparator = Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar;
        // The root path itself, given without a trailing separator, does not match and is
        // rejected.
        if (canonical.StartsWith(rootWithSeparator, PathComparison))
        {
            return true;
        }

        _logger.LogWarning("Rejecting object download: requested path is outside the configured data root");
        return false;
    }

    private bool IsSafeFromReparse(string canonical, string root)
    {
        // A canonical in-root string can still name a link that points outside the jail, so inspect the requested file.
        var fileInfo = new System.IO.FileInfo(canonical);
        // An entry counts as a link when it reports a link target or, if it exists, carries the
        // reparse-point attribute; a missing ordinary path passes here and later fails in Download
        // as file not found.
        if (!(fileInfo.LinkTarget is not null ||
              (fileInfo.Exists && fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))))
        {
            return true;
        }

        // The file is a link: accept it only when its final target stays inside the data root.
        var rootWithSeparator = Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar;
        // returnFinalTarget follows a chain of links to its end; a null result, when the target
        // cannot be resolved, is rejected.
        var linkTarget = fileInfo.ResolveLinkTarget(returnFinalTarget: true)?.FullName;
        if (linkTarget is not null && linkTarget.StartsWith(rootWithSeparator, PathComparison))
        {
            return true;
        }

        _logger.LogWarning(
            "Rejecting object download: requested path traverses a link whose target is outside the configured data root");
        return false;
    }

    /// <summary>
    /// Windows paths compare case-insensitively, while other platforms require an exact ordinal
    /// match.
    /// </summary>
    private static StringComparison PathComparison =>
        OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
    #endregion
}
