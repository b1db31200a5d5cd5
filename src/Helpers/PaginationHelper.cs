/*
 * Builds and applies pagination. It slices in-memory collections by page, creates Pagination
 * objects from request parameters or from a previous page, and maps offset/limit cursors onto
 * page-based requests. The pattern constants match next-page references in link strings.
 */
using Mddso.Common.Models.Pagination;

namespace Mddso.Common.Helpers;

public static class PaginationHelper
{
    public const string NextPagePattern = @"^.*(?=\?last)|>.*$";
    public const string AzureTagsNextPagePattern = @"\?(.*?)(?=>)";
    public const string TagsNextPagePattern = @"</?([^>]+)>;\s*rel='next'";

    /// <summary>
    /// A missing or non-positive page size returns every item. Otherwise page defaults to 1, so
    /// Page 3 with PageSize 10 skips 20 and takes 10; Page 0 gives a negative skip, which Skip
    /// treats as none.
    /// </summary>
    public static List<T> ApplyPageBasedPagination<T>(IReadOnlyCollection<T> items, Mddso.Common.Models.Pagination.Pagination? pagination) =>
        pagination?.PageSize is not > 0 ? items.ToList() : items
            .Skip(((pagination.Page ?? 1) - 1) * pagination.PageSize.Value).Take(pagination.PageSize.Value).ToList();


    /// <summary>
    /// Returns null when no page size is given, even if page, cursor or filter are set.
    /// </summary>
    public static Mddso.Common.Models.Pagination.Pagination? GetPaginationParameters(ushort? pageSize, ushort? page, string? cursor = null, string? filter = null)
    {
        return pageSize != null
            ? new Mddso.Common.Models.Pagination.Pagination(pageSize, page)
            {
                Cursor = cursor,
                ContentFilter = filter
            }
            : null;
    }

    /// <summary>
    /// Copies size, page, count and filter from the current pagination and attaches the new
    /// reference, cursor and last-page flag; the page number is not advanced here.
    /// </summary>
    public static Mddso.Common.Models.Pagination.Pagination? CreateNextPagination(Mddso.Common.Models.Pagination.Pagination? pagination,
        string prioritizedRepositoriesReference, string? cursor = null, bool? isLastPage = false)
    {
        return pagination != null
            ? new Mddso.Common.Models.Pagination.Pagination(pagination.PageSize, pagination.Page)
            {
                PageCount = pagination.PageCount,
                ContentFilter = pagination.ContentFilter,
                PrioritizedRepositoriesReference = prioritizedRepositoriesReference,
                Cursor = cursor,
                IsLastPage = isLastPage
            }
            : null;
    }

    /// <summary>
    /// Example: offset 25, limit 10 and max 20 give page size 10, page 3, skip 5 inside the page
    /// and take 5. The caller then reads page 3 and keeps items 25 to 29.
    /// </summary>
    public static PageBasedPagination ConvertOffsetToPageBasedPagination(int offset, int limit, int maxPageSize)
    {
        var pageSize = Math.Clamp(limit, 0, maxPageSize);
        var page = offset / pageSize + 1;
        var skipInsidePage = offset % pageSize;
        var take = Math.Min(limit, pageSize - skipInsidePage);

        return new PageBasedPagination()
        {
            Page = page,
            PageSize = pageSize,
            SkipInsidePage = skipInsidePage,
            Take = take
        };
    }

    /// <summary>
    /// An empty or whitespace cursor means offset 0; any other value must parse as a non-negative
    /// int.
    /// </summary>
    public static int ConvertCursorToOffset(string? cursor)
    {
        if (string.IsNullOrWhiteSpace(cursor))
        {
            return 0;
        }

        return (int.TryParse(cursor, out var offset) && offset is >= 0)
            ? offset
            : throw new ArgumentException("Invalid cursor value.", cursor);
    }
}
