/*
 * Resolves the IPv4 address this host advertises, once, when the resolver is built. It takes the
 * first running, non-loopback network interface that has a unicast IPv4 address which is neither
 * loopback nor link-local (169.254). It exposes that address as a string. If no address is found,
 * construction throws InvalidOperationException.
 */
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Mddso.Common.Services.Classes;

internal class DnsResolver: IDnsResolver
{
    private readonly ILogger<DnsResolver> _logger;
    
    public string ServiceAddress { get; private init; }
    
    public DnsResolver(ILogger<DnsResolver> logger)
    {
        _logger = logger;
        
        // Resolved in the constructor, so a host without a usable address fails here rather than
        // on a later read.
        ServiceAddress = ResolveServiceAddress();
        
        logger.LogInformation("Resolved service address: {ServiceAddress}", ServiceAddress);
    }

    private string ResolveServiceAddress()
    {
        return (GetLocalIpAddress() 
                ?? throw new InvalidOperationException("Unable to determine local IP address")).ToString();
    }

    private IPAddress? GetLocalIpAddress()
    {
        try
        {
            // Interface order decides the result: the first interface that yields a valid address
            // wins, and one with only 169.254.x.x addresses is skipped.
            return NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up
                             && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(GetValidIpAddressFromInterface)
                .FirstOrDefault(ip => ip != null);
        }
        catch (Exception exception)
        {
            // Logged and swallowed so that ResolveServiceAddress turns the null into a single
            // InvalidOperationException.
            _logger.LogCritical(exception, "Failed to get local IP address : {ErrorMessage}", exception.Message);
        }

        return null;
    }
    
    private static IPAddress? GetValidIpAddressFromInterface(NetworkInterface networkInterface)
    {
        return networkInterface.GetIPProperties()
                       .UnicastAddresses.Select(addr => addr.Address)
                       .FirstOrDefault(IsValidLocalIpAddress);
    }

    private static bool IsValidLocalIpAddress(IPAddress address)
    {
        // IPv6 addresses never pass this check.
        return address.AddressFamily == AddressFamily.InterNetwork
               && !IPAddress.IsLoopback(address)
               && !address.ToString().StartsWith("169.254");
    }
   
}
