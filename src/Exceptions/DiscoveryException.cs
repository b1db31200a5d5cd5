namespace Mddso.Common.Exceptions;

/// <summary>
/// A discovery that cannot go on, e.g. because its scan is not stored.
/// </summary>
public class DiscoveryException : Exception
{
    public DiscoveryException(string message) : base(message) { }
}
