using System.Net.Http;
using jalridex.mdcs.common;

namespace Mddso.Common.Services.Interfaces;

public static class DownloadHelper
{
    private const string ProductUserAgent = "MDSecureSupplyChain";

    /// <summary>
    /// The zip variant reuses the generic builder with the same wildcard Accept value, so zip
    /// downloads differ from others only by call site.
    /// </summary>
    public static DownloadObjectInformation GenerateZipDownloadInformation(string downloadLink, string fileName,
        string authInfo)
    {
        return GenerateDownloadInformation(downloadLink, fileName, authInfo, "*/*");
    }

    /// <summary>
    /// Every header value is sent as given; a null or empty authInfo still produces an
    /// Authorization entry. DownloadEndpoint must be an absolute URI or the Uri constructor throws.
    /// </summary>
    public static RestNoSizeDownloadObjectInformation GenerateDownloadInformation(string downloadLink, string fileName,
        string authInfo, string accept = "*/*")
    {
        return new RestNoSizeDownloadObjectInformation
        {
            DownloadEndpoint = new Uri(downloadLink),
            // There is no guarantee that the filename will contain an extension, so we do not specify one here
            FileName = fileName,
            Headers = new Dictionary<string, string>
            {
                { "User-agent", ProductUserAgent },
                { "Authorization", authInfo },
                { "Accept-Encoding", "gzip,deflate,br" },
                { "Accept", accept }
            },
            Protocol = DownloadProtocol.NoSize,
            Length = 0 // 0 -> No ProgressBar -> Fail when trying to access ProgressBar object
        };
    }
}

/// <summary>
/// Abstract base class for download results.
/// Implement IDisposable to properly clean up resources.
/// </summary>
public abstract class DownloadResult : IDisposable
{
    public abstract void Dispose();
}

/// <summary>
/// Represents the result of downloading from an HTTP stream.
/// </summary>
public sealed class StreamDownloadResult : DownloadResult
{
    /// <summary>
    /// HTTP response containing the download stream.
    /// Caller is responsible for disposing this when done.
    /// </summary>
    public required HttpResponseMessage Response { get; init; }

    /// <summary>
    /// File name from the Content-Disposition header, or the requested file name.
    /// </summary>
    public required string FileName { get; set; }

    /// <summary>
    /// Content length in bytes, if known.
    /// </summary>
    public long? Length { get; init; }

    /// <summary>
    /// MIME type from the Content-Type header.
    /// </summary>
    public required string ContentType { get; init; }

    /// <summary>
    /// Dispose method to clean up resources.
    /// </summary>
    public override void Dispose()
    {
        Response.Dispose();
    }
}
