// Stand-in for the maker's mdcs.common package: AES encryption of credentials in the form CredentialHelper decrypts.
using System.Security.Cryptography;
using System.Text;

namespace jalridex.mdcs.common;

public interface IManagedAesFactory
{
    IManagedAes CreateManagedAes();
}

public interface IManagedAes
{
    string EncryptUtf8ToBase64(string plainText);
}

public sealed class ManagedAesFactory : IManagedAesFactory
{
    public IManagedAes CreateManagedAes() => new ManagedAes(CredentialHelper.ReadKey());
}

/// <summary>Base64 of a fresh 16-byte IV followed by the AES-CBC (PKCS7) ciphertext of the UTF-8 text.</summary>
public sealed class ManagedAes(byte[] key) : IManagedAes
{
    public string EncryptUtf8ToBase64(string plainText)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        var iv = RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String([.. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv)]);
    }
}
