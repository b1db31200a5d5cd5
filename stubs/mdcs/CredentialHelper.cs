// Stand-in for the maker's mdcs.common package: decrypts stored credentials with AES, the key taken from MDSSC_CREDENTIALS_KEY.
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.common;

public enum CredentialAction
{
    Decrypt
}

public static class CredentialHelper
{
    private const string KeyVariable = "MDSSC_CREDENTIALS_KEY";

    /// <summary>
    /// The credentials are Base64 of a 16-byte IV followed by the AES-CBC (PKCS7) ciphertext of the UTF-8 text;
    /// the key is the Base64 value of MDSSC_CREDENTIALS_KEY. One key serves every tenant, so the scope factory
    /// and tenant id (with which the maker looks up a tenant's key) are not used.
    /// </summary>
    public static string ProcessCredentials(string credentials, IServiceScopeFactory serviceScopeFactory,
        CredentialAction action, string tenantId)
    {
        var key = ReadKey();
        var data = Convert.FromBase64String(credentials);
        using var aes = Aes.Create();
        aes.Key = key;
        return System.Text.Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }

    internal static byte[] ReadKey() => Convert.FromBase64String(Environment.GetEnvironmentVariable(KeyVariable)
        ?? throw new InvalidOperationException($"{KeyVariable} is not set."));
}
