// Stand-in for the maker's mdcs.common package: the string helpers its callers use.
namespace jalridex.mdcs.common;

public static class StringExtensions
{
    public static bool IsNullOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);
}
