/*
 * Turns a streamed HTTP download into extracted archive content. It accepts only a
 * StreamDownloadResult whose content type is in a fixed list. It then has the archive helper build
 * an archive from the stream and extract its files, and wraps that archive in an
 * ArchiveExtractedContent.
 */
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Services.Classes;

public class ArchiveExtractor : IExtractor
{
    private static readonly string[] SupportedTypeNames =
    [
        "application/zip", "application/gzip", "application/octet-stream", "application/x-tar", "application/x-gtar"
    ];

    private IArchiveHelper archiveHelper;

    public ArchiveExtractor(IArchiveHelper archiveHelper)
    {
        this.archiveHelper = archiveHelper;
    }

    public async Task<ExtractedContent> Extract(DownloadResult downloadResult, ArchiveType archiveType,
        CancellationToken cancellationToken)
    {
        if (downloadResult is not StreamDownloadResult streamDownloadResult)
                throw new ArgumentException("Expected StreamDownloadResult.", nameof(downloadResult));

        // The match ignores case, so "Application/Zip" passes. application/octet-stream is also
        // the downloader's fallback when no Content-Type header arrives, so such downloads are let
        // through.
        if (!SupportedTypeNames.Contains(streamDownloadResult.ContentType, StringComparer.OrdinalIgnoreCase))
                throw new NotSupportedException("File downloaded was not an archive!");

        var archive = await archiveHelper.CreateArchive(streamDownloadResult, archiveType, cancellationToken);
        // Extraction works on the archive built by the call above, so these two calls must stay in
        // this order.
        await archiveHelper.ExtractFilesInArchive(archive, cancellationToken);

        return new ArchiveExtractedContent(archive);
    }
}
