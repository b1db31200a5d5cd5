using System;
using System.Net;

namespace Mddso.Common.Validation;

/// <summary>
/// Validates a generated mddsc's service address (the URL an mdss node is told to dial)
/// before any connection attempt. Pure static class, no logging, exceptions, or I/O.
/// Used by the mdss node to reject URLs that resolve to a non-routable, loopback, or
/// link-local target.
/// </summary>
/// <remarks>
/// <para>
/// Design notes:
/// </para>
/// <list type="bullet">
///   <item><description>Validation only inspects URL shape and packet routability. It does not observe
///   credentials, payload contents, or attempt any TCP connection.</description></item>
///   <item><description>Hostnames are rejected unconditionally, including names that would
///   resolve to a private IP — the design requires the mddsc to be configured by IP.</description></item>
///   <item><description>Error messages are written for the mddsc operator, not the mdss node, so the
///   advice points at the right control plane.</description></item>
/// </list>
/// </remarks>
public static class ServiceAddressValidator
{
    /// <summary>
    /// Checks run in order: absolute URI, then shape, then host. The first failure is returned, so
    /// only one error is reported per call.
    /// </summary>
    public static ServiceAddressValidationResult Validate(string? serviceAddress, int expectedPort)
    {
        // A null or relative string fails here. An absolute URI is required so that Port and Host
        // are defined.
        if (!Uri.TryCreate(serviceAddress, UriKind.Absolute, out var uri))
        {
            return ServiceAddressValidationResult.Invalid("Service address is not a valid absolute URI.");
        }

        var shapeResult = ValidateUriShape(uri, expectedPort);
        if (!shapeResult.IsValid)
        {
            return shapeResult;
        }

        return ValidateHost(uri);
    }

    private static ServiceAddressValidationResult ValidateUriShape(Uri uri, int expectedPort)
    {
        // When no port is written, Uri supplies the scheme default, e.g. 443 for https. That
        // default must still equal expectedPort.
        if (uri.Port != expectedPort)
        {
            return ServiceAddressValidationResult.Invalid(
                $"Service address port {uri.Port} does not match expected gRPC port {expectedPort}.");
        }

        if (!string.IsNullOrEmpty(uri.UserInfo))
        {
            return ServiceAddressValidationResult.Invalid("Service address must not contain userinfo.");
        }

        // gRPC service endpoints have no path; reject any non-root URL so callers see a clear error.
        if (uri.AbsolutePath != "/")
        {
            return ServiceAddressValidationResult.Invalid("Service address must not contain a non-root path.");
        }

        if (!string.IsNullOrEmpty(uri.Query))
        {
            return ServiceAddressValidationResult.Invalid("Service address must not contain a query string.");
        }

        if (!string.IsNullOrEmpty(uri.Fragment))
        {
            return ServiceAddressValidationResult.Invalid("Service address must not contain a fragment.");
        }

        return ServiceAddressValidationResult.Valid();
    }

    private static ServiceAddressValidationResult ValidateHost(Uri uri)
    {
        // Reject hostname-typed addresses without doing any DNS lookup. The mddsc is
        // supposed to issue an IP literal on the local interface; allowing host names here
        // would defeat the container-network-boundary guarantee.
        if (uri.HostNameType != UriHostNameType.IPv4)
        {
            return ServiceAddressValidationResult.Invalid(
                $"Service address host must be an IPv4 literal (was {uri.HostNameType}).");
        }

        // The host was already classified as IPv4, so this parse is expected to succeed. It is
        // needed to obtain an IPAddress value.
        if (!IPAddress.TryParse(uri.Host, out var ipAddress))
        {
            return ServiceAddressValidationResult.Invalid(
                "Service address host is not a parseable IPv4 address.");
        }

        var disallowedReason = GetDisallowedReason(ipAddress);
        if (disallowedReason is not null)
        {
            return ServiceAddressValidationResult.Invalid(
                $"Service address host {ipAddress} is disallowed ({disallowedReason}).");
        }

        return ServiceAddressValidationResult.Valid();
    }

    private static string? GetDisallowedReason(IPAddress ip)
    {
        // Check most-specific classes first so the operator gets a precise reason.
        if (IPAddress.IsLoopback(ip))
        {
            return "loopback";
        }

        if (ip.IsUnspecified())
        {
            return "unspecified / 0.0.0.0/8";
        }

        if (ip.IsLinkLocal())
        {
            return "link-local";
        }

        // Broadcast 255.255.255.255 lives inside the 240.0.0.0/4 reserved class, which
        // covers it. A separate IPAddress.Broadcast comparison would be redundant.
        if (ip.IsMulticast())
        {
            return "multicast";
        }

        if (ip.IsReservedOrBroadcast())
        {
            return "reserved / broadcast";
        }

        return null;
    }
}
