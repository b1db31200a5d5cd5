/*
 * Holds paging settings built from an optional page size and page, which fall back to 10 items and
 * page 1, plus an init-only cursor, page count, last-page flag and content filter.
 */
namespace Mddso.Common.Models.Pagination;

public class Pagination (ushort? pageSize, ushort? page = null)
{
    private const ushort DefaultPage = 1;
    private const ushort DefaultPageSize = 10;
    private const ushort DefaultPageCount = 1;
    private const string DefaultFilter = "";
    public ushort? PageSize { get; } = pageSize ?? DefaultPageSize;
    public ushort? Page { get; } = page ?? DefaultPage;
    public ushort? PageCount { get; init; } = DefaultPageCount;
    public string? Cursor { get; init; } = null;
    public string? PrioritizedRepositoriesReference { get; init; } = null;
    public bool? IsLastPage { get; init; } = false;
    public string? ContentFilter { get; init; } = DefaultFilter;

    /// <summary>
    /// Page size 1 with a null page, which falls back to page 1.
    /// </summary>
    public static readonly Pagination SingleItem = new(1, null);
    public static readonly Pagination DefaultPagination = new(pageSize: DefaultPageSize);
}
