/*
 * Hands out HttpClient instances from an injected IHttpClientFactory. It picks one of two named
 * client registrations according to a flag that is captured once for the whole process.
 */
using System.Net.Http;
using Mddso.Common.Interfaces;
using Mddso.Common.Classes;

namespace Mddso.Common
{
    public sealed class HttpClientProvider : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Static readonly, so the flag is read once at type initialization and every provider
        /// instance in the process chooses the same named client from then on.
        /// </summary>
        private static readonly bool IsSslCertificateValidationIgnored = CommonEnvironmentVariables.IsSslCertificateValidationIgnored;

        public HttpClientProvider(IHttpClientFactory httpClientFactory)
        {
            // Inject the IHttpClientFactory
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Gets an HttpClient instance.
        /// </summary>
        /// <returns>An HttpClient instance.</returns>
        public HttpClient GetHttpClient()
        {
            // Get an HttpClient instance
            return !IsSslCertificateValidationIgnored ? _httpClientFactory.CreateClient("SecureClient") : _httpClientFactory.CreateClient("InsecureClient");
        }
    }
}
