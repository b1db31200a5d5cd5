/*
 * Character lengths of SHA-1 and SHA-256 digests written in hexadecimal.
 */
namespace Mddso.Common.Constants;

public static class HashHexLengths
{
    public const int Sha1 = 40;
    public const int Sha256 = 64;
}
