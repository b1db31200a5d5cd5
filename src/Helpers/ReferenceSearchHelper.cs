/*
 * Filters reference names by a case-insensitive substring search, skipping null entries. It then
 * returns one page of the matches together with the count of all matches before paging.
 */
using Mddso.Common.Models.Pagination;

namespace Mddso.Common.Helpers;

public static class ReferenceSearchHelper
{
    public static ReferenceSearchResult SearchAndPaginate(IEnumerable<string> references, string? search, Mddso.Common.Models.Pagination.Pagination pagination)
    {
        var refs = references.ToList();
        if (!string.IsNullOrWhiteSpace(search))
        {
            refs = refs.Where(reference => reference != null && reference.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        var availableReferencesCount = (uint)refs.Count;
        return new ReferenceSearchResult(PaginationHelper.ApplyPageBasedPagination(refs, pagination), availableReferencesCount);
    }
}
