using System.Net.Http;

namespace Mddso.Common.Interfaces
{
    /// <summary>
    /// Provides an HttpClient instance.
    /// </summary>
    public interface IHttpClientProvider
    {
        /// <summary>
        /// Gets an HttpClient instance.
        /// </summary>
        /// <returns>An HttpClient instance.</returns>
        HttpClient GetHttpClient();
    }
}
