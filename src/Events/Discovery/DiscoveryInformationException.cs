/*
 * Thrown by the converter when a required mode-specific value is null.
 */
namespace Mddso.Common.Events.Discovery;

public sealed class DiscoveryInformationException : Exception
{
    public DiscoveryInformationException(string message) : base(message)
    { }
}
