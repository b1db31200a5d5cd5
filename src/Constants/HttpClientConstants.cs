/*
 * Name keys for secure and insecure HTTP clients, plus a protocol number.
 */
namespace Mddso.Common.Constants;

public static class HttpClientConstants
{
    public const string InsecureClient = "InsecureClient";

    public const string SecureClient = "SecureClient";

    public const int MdsscGrpcProtocol = 1000;
}
