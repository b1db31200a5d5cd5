using System.Net.Http.Headers;

namespace Mddso.Common.Helpers;

/// <summary>
/// JSON over HTTP: an authenticated GET and a POST, each read back as T.
/// </summary>
public interface IHttpHelper
{
    Task<T?> GetAsync<T>(string url, string token, string authType, List<MediaTypeWithQualityHeaderValue>? headers = null,
        CancellationToken cancellationToken = default);
    Task<T?> PostAsync<T>(string url, HttpContent content, CancellationToken cancellationToken = default);
}
