/*
 * Lists the file entries of a zip archive without extracting them. Each non-directory entry
 * becomes a ZipFileInArchive with a logical path that drops a leading archive-name folder, a
 * flattened staging path under the staging root and archive ID, and an open input stream. Status
 * starts as NotExtracted, so writing the files to disk is left to whoever consumes the list.
 */
using Mddso.Common.Classes;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using ICSharpCode.SharpZipLib.Zip;
using jalridex.mdcs.common;

namespace Mddso.Common.Services.Classes;

public class ZipArchiveExtractor : IArchiveExtractor
{
    public List<FileInArchive> GetFilesInArchive(Archive archive, CancellationToken cancellationToken)
    {
        // The second argument leaves archive.ArchiveStream open when the ZipFile is disposed. The
        // ZipFile is not disposed here, because every returned entry stream reads through it.
        var zipFile = new ZipFile(archive.ArchiveStream, true);
        var files = new List<FileInArchive>();
        var stagingRoot = CommonEnvironmentVariables.GetStagingRoot();

        foreach (ZipEntry zipEntry in zipFile)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Directory entries end in a separator, so they give an empty file name and are
            // skipped.
            var fileName = Path.GetFileName(zipEntry.Name);
            if (string.IsNullOrWhiteSpace(fileName))
                continue;

            // ZipEntry: "/archives/file.zip/extracted/folder/file.ext" => 
            //      FileName: "file.ext"
            //      DirectoryName: "archives/file.zip/extracted/folder"
            //      FilePath: "archives/file.zip/extracted/folder/file.ext"
            var directoryName = Path.GetDirectoryName(zipEntry.Name) ?? string.Empty;
            //remove archive name from path, where it is the leading folder
            if (directoryName == archive.ArchiveName || directoryName.StartsWith(archive.ArchiveName + Path.DirectorySeparatorChar))
                directoryName = directoryName[archive.ArchiveName.Length..];

            //if file is in archive root => ZipEntry: "/archives/file.zip/file.ext" => FilePath: "/file.ext"
            if (directoryName.IsNullOrWhiteSpace())
            {
                directoryName = "/";
            }

            // For example, "/folder/sub" becomes "folder_sub" and the root "/" becomes empty, so
            // root files keep their bare name.
            var safeDirPart = directoryName.Replace('/', '_').Replace('\\', '_').Trim('_');

            var flatFileName = string.IsNullOrEmpty(safeDirPart)
                ? fileName
                : safeDirPart + "_" + fileName;

            // The entry's index keeps apart entries that flatten to the same name, such as
            // "a/b.txt" and "a_b.txt".
            var pathOnDisk = Path.Combine(stagingRoot, archive.ArchiveId.ToString(), zipEntry.ZipFileIndex + "_" + flatFileName);

            // For a root file FilePath is "/file.ext", because "/" trims to empty before the slash
            // is added.
            var file = new ZipFileInArchive
            {
                ArchiveId = archive.ArchiveId,
                FileName = fileName,
                FilePath = directoryName.TrimEnd('/') + "/" + fileName,
                FileSize = zipEntry.Size,
                PathOnDisk = pathOnDisk,
                ZipFileStream = zipFile.GetInputStream(zipEntry.ZipFileIndex),
                Status = ExtractionStatus.NotExtracted,
            };

            files.Add(file);
        }

        return files;
    }
}
