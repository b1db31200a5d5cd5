/*
 * Holds paging, sorting, filtering and search settings for repository queries and turns page
 * number and size into skip, take and fetch counts. Page and page size are normalized once at
 * init, so the derived members read them without further checks.
 */
namespace Mddso.Common.Data.Repositories.Generics;

public partial record QueryOptions
{
    public QueryOptions() : this(page: DefaultPage, pageSize: DefaultPageSize, sortBy: null, sortOrder: null, filter: null, search: null)
    { }

    private const int DefaultPageSize = 10;
    private const int DefaultPage = 0;
    private const int MaxPageSize = 10000;
    private readonly int? _page;
    private readonly int? _pageSize;

    public QueryOptions(
        int? page = DefaultPage,
        int? pageSize = DefaultPageSize,
        string? sortBy = null,
        SortOrder? sortOrder = null,
        string? filter = null,
        string? search = null)
    {
        this.Page = page;
        this.PageSize = pageSize;
        this.SortBy = sortBy;
        this.SortOrder = sortOrder;
        this.Filter = filter;
        this.Search = search;
    }

    public int? Page
    {
        get => _page;
        // Negative pages become 0; null stays null.
        init => _page = value is null ? default : Math.Max(0, value ?? 0);
    }

    public int? PageSize
    {
        get => _pageSize;
        // Non-null sizes are clamped to 1..10000, so 0 becomes 1 and 50000 becomes 10000.
        init => _pageSize = value is null ? default
                            : Math.Clamp(value ?? DefaultPageSize, 1, MaxPageSize);
    }
    public string? SortBy { get; init; }
    public SortOrder? SortOrder { get; init; }
    public string? Filter { get; init; }
    public string? Search { get; init; }

    /// <summary>
    /// If either value is null the product is null and Skip is 0; page 2 of size 10 gives 20.
    /// </summary>
    public int Skip
        => PageSize * Page ?? default;
    public int Take
        => IsPaged ? PageSize!.Value : int.MaxValue;
    public int FetchSize
        => IsPaged && Take < int.MaxValue ? Take + 1 : Take;

    public int CalculateTotalPages(int totalCount)
        => (int)Math.Ceiling(totalCount / (double)PageSize.GetValueOrDefault(1));

    public static int CalculatePage(int pageSize, int skip)
    {
        // Guards the division against a zero page size.
        if (pageSize <= 0) return 0;
        // Integer division rounds down: skip 25 with size 10 gives page 2.
        return skip / pageSize;
    }

    public static readonly QueryOptions Default = new QueryOptions();
}
