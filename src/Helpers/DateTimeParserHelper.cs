/*
 * Parses a timestamp as UTC, returning null for blank input or input that is neither in ISO 8601
 * "Z" form nor in RFC 1123 form.
 */
using System.Globalization;

namespace Mddso.Common.Helpers;

public static class DateTimeParserHelper
{
    /// <summary>
    /// These are exact formats, so each fraction length needs its own entry. A value with three
    /// fractional digits matches only the fffZ entry, and a value ending in +02:00 instead of Z
    /// matches none of them.
    /// </summary>
    private static readonly string[] IsoFormats =
    [
        "yyyy-MM-ddTHH:mm:ss.fffffffZ",
        "yyyy-MM-ddTHH:mm:ss.ffffffZ",
        "yyyy-MM-ddTHH:mm:ss.fffffZ",
        "yyyy-MM-ddTHH:mm:ss.ffffZ",
        "yyyy-MM-ddTHH:mm:ss.fffZ",
        "yyyy-MM-ddTHH:mm:ss.ffZ",
        "yyyy-MM-ddTHH:mm:ss.fZ",
        "yyyy-MM-ddTHH:mm:ssZ",
    ];

    /// <summary>
    /// Together these flags read the value as UTC and keep it in UTC, rather than converting it to
    /// local time.
    /// </summary>
    private static readonly DateTimeStyles UtcDateTimeStyles =
        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;

    private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

    public static DateTime? TryParseUtcDate(string? dateStr)
    {
        if (string.IsNullOrWhiteSpace(dateStr))
        {
            return null;
        }

        if (DateTime.TryParseExact(dateStr, IsoFormats, InvariantCulture, UtcDateTimeStyles, out var isoResult))
        {
            return DateTime.SpecifyKind(isoResult, DateTimeKind.Utc);
        }

        // "R" is the RFC 1123 pattern, as used in HTTP date headers. It is tried only after every
        // ISO format has failed.
        if (DateTime.TryParseExact(dateStr, "R", InvariantCulture, UtcDateTimeStyles, out var rfc1123Result))
        {
            return DateTime.SpecifyKind(rfc1123Result, DateTimeKind.Utc);
        }

        return null;
    }
}
