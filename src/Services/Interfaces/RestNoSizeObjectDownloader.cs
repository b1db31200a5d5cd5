/*
 * Sends a GET for a RestNoSizeDownloadObjectInformation and returns the open response as a
 * StreamDownloadResult without reading its body. Only the headers have been read on return, so the
 * body stream stays live and whoever holds the result must dispose it. On a non-success status,
 * the response is disposed here and the exception propagates.
 */
using Mddso.Common.Data;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;

namespace Mddso.Common.Services.Interfaces;

public class RestNoSizeObjectDownloader : IObjectDownloader
{
    private IHttpClientProvider httpClientProvider;
    private ILogger<RestNoSizeObjectDownloader> _logger;

    public RestNoSizeObjectDownloader(IHttpClientProvider httpClientProvider, ILogger<RestNoSizeObjectDownloader> logger)
    {
        this.httpClientProvider = httpClientProvider;
        this._logger = logger;
    }

    /// <summary>
    ///     Sends the download request and returns the response stream for downstream classes to read.
    /// </summary>
    public async Task<DownloadResult> DownloadObjectAsync(
        DownloadObjectInformation downloadInformation,
        CancellationToken cancellationToken = default)
    {
        // Any other DownloadObjectInformation subtype is rejected before a request is built.
        if (downloadInformation is not RestNoSizeDownloadObjectInformation downloadInfo)
        {
            throw new ArgumentException("Invalid download information type", nameof(downloadInformation));
        }

        var httpClient = httpClientProvider.GetHttpClient();

        using var request = new HttpRequestMessage(HttpMethod.Get, downloadInfo.DownloadEndpoint);
        // TryAddWithoutValidation skips HttpClient's format checks. A header it refuses, such as a
        // content header on request headers, is silently dropped, and a null Headers map skips
        // this step.
        downloadInfo.Headers?
            .ToList()
            .ForEach(header => request.Headers.TryAddWithoutValidation(header.Key, header.Value));

        // ResponseHeadersRead returns once headers arrive, leaving the body unread for the
        // consumer to stream.
        var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        try
        {
            response.EnsureSuccessStatusCode();
        }
        catch
        {
            // Nothing takes ownership of a failed response, so it is released here.
            response.Dispose();
            throw;
        }
        
        var length = response.Content.Headers.ContentLength;
        _logger.LogDebug(
            "Successfully downloaded from {Length} bytes from {FileUri}",
            length,
            downloadInfo.DownloadEndpoint);

        return new StreamDownloadResult
        {
            FileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? downloadInfo.FileName,
            Response = response,
            Length = length,
            ContentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream"
        };
    }
}
