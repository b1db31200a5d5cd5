/*
 * Page and size with optional in-page skip and take, both defaulting to 0; SingleItem takes one
 * item from page 1.
 */
namespace Mddso.Common.Models.Pagination;

public class PageBasedPagination {
    public required int Page { get; init; }
    public required int PageSize { get; init; }
    public int? SkipInsidePage { get; init; } = 0;
    public int? Take { get; init; } = 0;

    public static readonly PageBasedPagination SingleItem = new() { Page = 1, PageSize = 1, Take = 1 };
}
