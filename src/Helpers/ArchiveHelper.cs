/*
 * Downloads a streamed HTTP response into a staging file, opens that file for reading and asks a
 * type-specific extractor for its entry list. It also creates an empty extraction folder. The file
 * and the folder are both named by one new GUID, so DeleteArchive can find both again from the id
 * alone. ExtractFilesInArchive hands every entry to the file hash helper in parallel. ExtractFile
 * writes a single entry's stream to its path on disk and records the outcome in the entry's
 * Status. The caller owns the returned Archive, including the read stream it holds open.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Classes;
using Mddso.Common.Extensions;
using Mddso.Common.Mediator;
using Mddso.Common.Models;

namespace Mddso.Common.Helpers;

public class ArchiveHelper : IArchiveHelper
{
    private readonly IArchiveExtractorFactory _extractorFactory;
    private readonly IFileHashHelper _fileHashHelper;
    private readonly ILogger<ArchiveHelper> _logger;

    public ArchiveHelper(IArchiveExtractorFactory extractorFactory, IFileHashHelper fileHashHelper, ILogger<ArchiveHelper> logger)
    {
        _extractorFactory = extractorFactory;
        _fileHashHelper = fileHashHelper;
        _logger = logger;
    }


    /// <summary>
    /// 131072 bytes (128 KiB) of buffer, used by the archive write stream, the archive read stream
    /// and each per-entry write stream.
    /// </summary>
    private const int FileBufferSize = 131072;

    /// <summary>
    /// The download result is disposed in finally on both success and failure. Any failure is
    /// logged and rethrown as an ArchiveException carrying the inner message. The returned Archive
    /// keeps a read stream opened with FileShare.None, so no other handle can open the archive file
    /// until that Archive is disposed.
    /// </summary>
    public async Task<Archive> CreateArchive(StreamDownloadResult downloadResult,
        ArchiveType archiveType,
        CancellationToken cancellationToken)
    {
        // The same id names the staging file ("<guid>" plus the type's extension) and the
        // extraction folder ("<guid>").
        var archiveId = Guid.NewGuid();
        var archivePath = Path.Combine(CommonEnvironmentVariables.GetStagingRoot(), archiveId + archiveType.GetExtension()) ??
                          throw new ArchiveException("Can't access the temp folder");

        Archive? archiveToReturn = null;
        try
        {
            var extractor = _extractorFactory.GetExtractor(archiveType);

            if (!Enum.IsDefined(archiveType))
            {
                throw new ArchiveException("Archive type must be of type : " +
                                           string.Join(',', Enum.GetValues<ArchiveType>()));
            }

            _logger.LogInformation("Creating archive {ArchivePath} of type {ArchiveType}", archivePath, archiveType);
            // Trim runs before the quotes are removed: ` "report.zip" ` becomes `"report.zip"`,
            // then `report.zip`, and finally `report`.
            var archiveName = Path.GetFileNameWithoutExtension(downloadResult.FileName.Trim().Replace("\"", ""));


            #region ExportToDisk

            // CreateNew throws if the path already exists. The using block closes the write handle
            // before the file is reopened for reading below, because both handles use
            // FileShare.None and could not coexist.
            await using (var archiveFileStream = new FileStream(archivePath, FileMode.CreateNew, FileAccess.Write, FileShare.None, FileBufferSize, FileOptions.Asynchronous))
            {
                await (await downloadResult.Response.Content.ReadAsStreamAsync(cancellationToken)).CopyToAsync(
                    archiveFileStream, cancellationToken);
            }


            #endregion

            var extractionPath = Path.Combine(CommonEnvironmentVariables.GetStagingRoot(), archiveId.ToString());

            archiveToReturn = new Archive
            {
                ArchiveId = archiveId,
                ArchivePath = archivePath,
                ExtractionFolderPath = extractionPath,
                ArchiveName = archiveName,
                ArchiveType = archiveType,
                ArchiveStream = new FileStream(archivePath, FileMode.Open, FileAccess.Read,
                    FileShare.None, FileBufferSize, FileOptions.Asynchronous)
            };

            // The extractor receives the fully populated Archive, including its open
            // ArchiveStream, so the Archive must be built before this call.
            archiveToReturn.FilesInArchive = extractor.GetFilesInArchive(archiveToReturn, cancellationToken);
            _logger.LogInformation("Created archive {ArchivePath} for {ArchiveName} with {FileCount} files",
                archiveToReturn.ArchivePath, archiveToReturn.ArchiveName, archiveToReturn.FilesInArchive.Count);

            // The folder is created only after the entry listing has succeeded, so the failure
            // path has only the file to remove.
            Directory.CreateDirectory(extractionPath);

            return archiveToReturn;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to create archive {ArchiveName} : {ErrorMessage}", downloadResult.FileName, e.Message);
            // Closes the archive stream if it was opened, then removes the partly written archive
            // file; the extraction folder is created only on success, so there is nothing else to
            // remove here.
            if (archiveToReturn is not null)
                await archiveToReturn.DisposeAsync();
            File.Delete(archivePath);
            throw new ArchiveException("Failed to create archive : " + e.Message);
        }
        finally
        {
            downloadResult.Dispose();
        }
    }

    /// <summary>
    /// Rebuilds the paths that CreateArchive used from the id. The file is deleted first, then the
    /// folder. A file or folder that is already gone is logged as a warning rather than treated as
    /// an error.
    /// </summary>
    public void DeleteArchive(Guid archiveId)
    {
        var extractionFolderPath = Path.Combine(CommonEnvironmentVariables.GetStagingRoot(), archiveId.ToString());
        DeleteArchiveFile(archiveId, extractionFolderPath);
        DeleteArchiveExtractionFolder(extractionFolderPath);
    }

    private void DeleteArchiveExtractionFolder(string extractionFolderPath)
    {
        if (Directory.Exists(extractionFolderPath))
        {
            Directory.Delete(extractionFolderPath, true);
            _logger.LogInformation("Deleted extracted archive folder {ArchivePath}", extractionFolderPath);
        }
        else
        {
            _logger.LogWarning("Extracted archive folder marked for removal {ArchivePath} not present on disk anymore!",
                extractionFolderPath);
        }
    }

    private void DeleteArchiveFile(Guid archiveId, string extractionFolderPath)
    {
        // Only the id is known here, not the archive type, so any extension is matched and the
        // first hit is taken.
        var file = Directory.EnumerateFiles(CommonEnvironmentVariables.GetStagingRoot(), $"{archiveId}.*")
            .FirstOrDefault();
        if (file is null)
        {
            _logger.LogWarning("Archive file marked for removal {ArchivePath} not present on disk anymore!",
                extractionFolderPath);
            return;
        }

        File.Delete(file);

        _logger.LogInformation("Deleted archive file {ArchiveFile}", file);
    }

    /// <summary>
    /// Entries are processed concurrently with Parallel.ForEachAsync's default degree of
    /// parallelism. Cancellation stops new entries from starting and surfaces as an
    /// OperationCanceledException.
    /// </summary>
    public async Task ExtractFilesInArchive(Archive archive, CancellationToken cancellationToken)
    {
        await Parallel.ForEachAsync(archive.FilesInArchive, cancellationToken, async (file, ct) =>
        {
            await _fileHashHelper.ComputeHashAndExtract(file, HashingAlgorithm.SHA256, ct);
        });
    }

    /// <summary>
    /// Cancellation is checked before the entry is touched. Skipped entries are left alone and
    /// their stream is not disposed. For every other entry, failures, including cancellation during
    /// the copy, are logged and recorded as Failed instead of thrown. The entry's stream is always
    /// disposed afterwards.
    /// </summary>
    public async Task ExtractFile(FileInArchive file, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (file.Status != ExtractionStatus.Skipped)
        {
            try
            {
                // CreateNew fails if the target file already exists; that lands in the catch and
                // marks the entry Failed.
                await using var fileStream = new FileStream(file.PathOnDisk, FileMode.CreateNew, FileAccess.Write, FileShare.None, FileBufferSize, FileOptions.Asynchronous);
                await file.FileStream.CopyToAsync(fileStream, cancellationToken);
                file.Status = ExtractionStatus.Completed;
            }
            catch (Exception e)
            {
                file.Status = ExtractionStatus.Failed;
                _logger.LogError(e, "Failed to extract file {FilePath}/{FileName} : {ExceptionMessage}", file.FilePath, file.FileName, e.Message);
            }
            finally
            {
                await file.FileStream.DisposeAsync();
            }
        }
    }
}
