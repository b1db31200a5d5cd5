// Stand-in for the maker's mdcs.common package: the names of the HTTP clients a host registers.
namespace jalridex.mdcs.common;

public static class HttpClientName
{
    public const string BasicClient = "BasicClient";
}
