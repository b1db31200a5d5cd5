using System.Text;

namespace Mddso.Common.Extensions;

public static class Base64Extensions
{
    /// <summary>Base64 of the UTF-8 bytes of the text.</summary>
    public static string EncodeToBase64(this string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

    /// <summary>UTF-8 text of the Base64 value; throws FormatException when it is not Base64.</summary>
    public static string DecodeFromBase64(this string value) => Encoding.UTF8.GetString(Convert.FromBase64String(value));
}
