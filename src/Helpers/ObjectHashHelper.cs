/*
 * Fingerprints an object as the 64-character lowercase hex SHA-256 of its default JSON
 * serialization, so equal serialized forms give equal hashes.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Mddso.Common.Helpers;

public static class ObjectHashHelper
{
    public static string ComputeObjectHash<T>(T obj)
    {
        var serializedInput = JsonSerializer.Serialize(obj);
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(serializedInput)));
    }
}
