/*
 * Holds one page of query items and whether further items remain beyond it.
 */
namespace Mddso.Common.Data.Repositories.Generics;

public record PaginatedResult<T>(IEnumerable<T> Items, bool HasMoreItems)
{
    public IEnumerable<T> Items { get; init; } = Items;

    public bool HasMoreItems { get; init; } = HasMoreItems;
}
