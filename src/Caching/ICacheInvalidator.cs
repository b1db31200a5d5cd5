/*
 * Contract for removing cached entries, either those for one connection id or all of them.
 */
namespace Mddso.Common.Caching;

public interface ICacheInvalidator
{
    Task InvalidateForConnection(string connectionId, CancellationToken cancellationToken);
    Task InvalidateAll(CancellationToken cancellationToken);
}
