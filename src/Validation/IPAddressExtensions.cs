using System.Net;

namespace Mddso.Common.Validation;

/// <summary>
/// Membership test for IPv4 address classes not covered by <see cref="IPAddress"/>'s
/// built-in helpers (unspecified, link-local, multicast, reserved, broadcast).
/// </summary>
/// <remarks>
/// Ranges are represented as <see cref="IPNetwork"/> values — the BCL's modern CIDR
/// primitive (.NET 8+) — and membership is evaluated natively by
/// <see cref="IPNetwork.Contains(IPAddress?)"/>. IPv4-only.
/// </remarks>
internal static class IPAddressExtensions
{
    private static readonly IPNetwork UnspecifiedNetwork = IPNetwork.Parse("0.0.0.0/8");
    private static readonly IPNetwork LinkLocalNetwork = IPNetwork.Parse("169.254.0.0/16");
    private static readonly IPNetwork MulticastNetwork = IPNetwork.Parse("224.0.0.0/4");
    private static readonly IPNetwork ReservedNetwork = IPNetwork.Parse("240.0.0.0/4");

    /// <summary>0.0.0.0/8 — unspecified ("any")</summary>
    public static bool IsUnspecified(this IPAddress ip) => UnspecifiedNetwork.Contains(ip);

    /// <summary>169.254.0.0/16 — link-local</summary>
    public static bool IsLinkLocal(this IPAddress ip) => LinkLocalNetwork.Contains(ip);

    /// <summary>224.0.0.0/4 — multicast</summary>
    public static bool IsMulticast(this IPAddress ip) => MulticastNetwork.Contains(ip);

    /// <summary>
    /// 240.0.0.0/4 — reserved / experimental, which also contains the broadcast address.
    /// </summary>
    public static bool IsReservedOrBroadcast(this IPAddress ip) => ReservedNetwork.Contains(ip);
}
