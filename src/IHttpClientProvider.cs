/*
 * Abstraction through which callers obtain an HttpClient instead of constructing one themselves.
 */
using System.Net.Http;

namespace Mddso.Common;

public interface IHttpClientProvider
{
    HttpClient GetHttpClient();
}
