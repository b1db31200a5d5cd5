/*
 * Extension methods that apply QueryOptions to an IQueryable: a text search, an ordering through
 * System.Linq.Dynamic.Core, and paging that also reports whether more rows exist. Each one returns
 * its input unchanged when the options, or the value it depends on, are null.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Dynamic.Core;

namespace Mddso.Common.Data.Repositories.Generics
{
    public static class QueryableExtensions
    {
        public static async Task<PaginatedResult<T>> PaginateObjects<T>(
            this IQueryable<T> query,
            QueryOptions pagination,
            CancellationToken cancellationToken = default)
        {
            // If Page or PageSize is missing, every row is returned and hasMoreResults is false.
            if (pagination == null || pagination.Page == null || pagination.PageSize == null)
            {
                return new PaginatedResult<T>(await query.ToListAsync(cancellationToken), false);
            }

            // Page counts from zero. For Page 2 and PageSize 10, skip is 20.
            var skip = (pagination.Page * pagination.PageSize) ?? 0;
            var take = pagination.PageSize ?? 1;

            // One extra row is fetched to learn whether another page follows. For PageSize 10, up
            // to 11 rows are read, and 11 means more exist, while only the first 10 are returned.
            var items = await query.Skip(skip).Take(take + 1).ToListAsync(cancellationToken);


            bool hasMoreResults = items.Count > take;

            return new PaginatedResult<T>(items.Take(take), hasMoreResults);
        }
        public static IQueryable<T> ApplySort<T>(this IQueryable<T> query, QueryOptions pagination)
        {

            if (pagination == null)
            {
                return query;
            }
            if (pagination.SortBy == null)
            {
                return query;
            }

            // SortBy must name a public instance property, matched without regard to case.
            // Otherwise the query falls back to "Id DESC". A null SortOrder sorts ascending.
            // Example: SortBy "name" with no order gives "name ASC", and SortBy "bogus" gives "Id
            // DESC".
            var ordering = typeof(T).GetProperty(pagination.SortBy, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) != null ? $"{pagination.SortBy}{(pagination.SortOrder.GetValueOrDefault() == SortOrder.DESC ? " DESC" : " ASC")}" : "Id DESC";
            query = query.OrderBy(ordering);
            return query;
        }

        public static IQueryable<T> ApplySearch<T>(this IQueryable<T> query, QueryOptions pagination) where T : BaseObject
        {

            if (pagination == null)
            {
                return query;
            }
            // An empty or whitespace-only search adds no filter. ApplySearch is C# that EF cannot
            // translate, so it runs over the loaded rows and the query keeps the ids that matched.
            if (!string.IsNullOrWhiteSpace(pagination.Search))
            {
                var matchingIds = query.AsEnumerable().Where(o => o.ApplySearch(pagination.Search)).Select(o => o.Id).ToList();
                query = query.Where(o => matchingIds.Contains(o.Id));
            }
            return query;
        }
    }
}
