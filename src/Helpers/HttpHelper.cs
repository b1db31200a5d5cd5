/*
 * Sends GET and POST requests through a named client from the injected factory and reads the JSON
 * body as a typed result. Both methods throw HttpHelperException when the body deserializes to
 * null. When the body is not valid JSON, they throw it with the raw body text as the message. GET
 * adds an authorization header and optional Accept values, then reads the body whatever the
 * status. POST checks the status first and fails with the code and body on any non-success
 * response.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using jalridex.mdcs.common;

namespace Mddso.Common.Helpers;

public sealed class HttpHelperException : Exception
{
    public HttpHelperException(string message) : base(message)
    {
    }
}

public class HttpHelper : IHttpHelper
{
    private readonly IHttpClientFactory _httpClientFactory;

    public HttpHelper(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<T?> GetAsync<T>(
        string url,
        string token,
        string authType,
        List<MediaTypeWithQualityHeaderValue>? headers = null,
        CancellationToken cancellationToken = default
    )
    {
        // Stops before any request is built if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();
        using HttpRequestMessage requestMessage = new(HttpMethod.Get, url);

        // authType becomes the scheme and token its parameter, e.g. "Bearer" plus the token gives
        // "Bearer <token>".
        requestMessage.Headers.Authorization = new AuthenticationHeaderValue(authType, token);
        if (headers != null)
        {
            foreach (var header in headers)
            {
                requestMessage.Headers.Accept.Add(header);
            }
        }

        using HttpClient restClient = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using HttpResponseMessage result = await restClient.SendAsync(requestMessage, cancellationToken);

        try
        {
            var content = await result.Content.ReadFromJsonAsync<T>(cancellationToken);
            // A body of JSON null deserializes to null and is reported as an empty response rather
            // than returned.
            return content ?? throw new HttpHelperException("Empty response !");
        }
        catch (System.Text.Json.JsonException)
        {
            // The exception message carries the raw body text, such as an HTML error page, in
            // place of the failed JSON parse.
            throw new HttpHelperException(await result.Content.ReadAsStringAsync(cancellationToken) ??
                                          throw new HttpHelperException("Failed to convert response content to string !"));
        }
    }

    public async Task<T?> PostAsync<T>(
        string url,
        HttpContent content,
        CancellationToken cancellationToken = default
    )
    {
        cancellationToken.ThrowIfCancellationRequested();
        using HttpClient restClient = _httpClientFactory.CreateClient(HttpClientName.BasicClient);

        using var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);
        // Disposing the request message at the end of the method also disposes this content, so
        // the caller's HttpContent cannot be reused afterwards.
        requestMessage.Content = content;
        using var response = await restClient.SendAsync(requestMessage, cancellationToken);

        try
        {
            // Only 2xx responses are deserialized; any other status falls through to the exception
            // that quotes the code and body.
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<T>(cancellationToken);
                return result ?? throw new HttpHelperException("Empty response !");
            }

            var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new HttpHelperException($"Request failed with status code {response.StatusCode}: {errorContent}");
        }
        catch (System.Text.Json.JsonException)
        {
            throw new HttpHelperException(await response.Content.ReadAsStringAsync(cancellationToken) ??
                                          throw new HttpHelperException("Failed to convert response content to string !"));
        }
    }
}
