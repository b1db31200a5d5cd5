// Stand-in for the maker's core.infrastructure package: the read-through provider contracts that the library's cached providers implement.
namespace jalridex.mdss.core.infrastructure;

public interface IReadCachedProvider<T>
{
    Task<T?> GetById(string id, CancellationToken cancellationToken);
}

public interface ICachedProvider<T>
{
    Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken);
}
