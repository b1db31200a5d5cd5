/*
 * Does create, read, update, delete and paged query work for any BaseObject type through Entity
 * Framework Core. Each method opens its own DbContext from the factory and disposes it before
 * returning. Nothing tracked carries over between calls, so each call stands alone. Queries that
 * return lists run search first, then sort, then paging, through QueryableExtensions.
 */
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.CodeAnalysis;

namespace Mddso.Common.Data.Repositories.Generics
{
    public class PostgresObjectRepository<T>(IDbContextFactory<Mddso.Common.Data.Contexts.DbContext> contextFactory) : IObjectRepository<T>
        where T : BaseObject, new()
    {
        protected readonly IDbContextFactory<Mddso.Common.Data.Contexts.DbContext> _contextFactory = contextFactory;

        /// <summary>
        /// Adds the object, saves it, and returns the same instance the caller passed in.
        /// </summary>
        public async Task<T> Create([NotNull] T obj, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            await context.AddAsync(obj, cancellationToken);
            await context.SaveChangesAsync(cancellationToken);
            return obj;
        }

        public async Task<T?> GetById(string id, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await context.Set<T>().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
        }

        public async Task<bool> Update([NotNull] T obj, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // Marking the whole entity Modified writes every mapped column from obj. The object
            // does not need to have been loaded first, but any property left at its default
            // overwrites the stored value.
            context.Entry(obj).State = EntityState.Modified;
            try
            {
                var updated = await context.SaveChangesAsync(cancellationToken);
                return updated > 0;
            }
            catch (DbUpdateConcurrencyException)
            {
                // EF reports an UPDATE that matched no row as a concurrency conflict. A missing row
                // yields false; an existing row whose RowVersion changed still throws.
                if (await context.Set<T>().AnyAsync(x => x.Id == obj.Id, cancellationToken))
                {
                    throw;
                }

                return false;
            }
        }

        public async Task<bool> Delete(string id, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // Deletes in one statement without loading the row. An id that matches nothing gives 0
            // rows and returns false.
            var deletedCount = await context.Set<T>().Where(o => o.Id == id).ExecuteDeleteAsync(cancellationToken);

            return deletedCount > 0;
        }

        public async Task<PaginatedResult<T>> GetAll(QueryOptions? pagination, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // The order matters: filtering by search, then ordering, then Skip/Take, means page
            // boundaries follow the sorted, filtered sequence. A null pagination returns every
            // row, unsorted and unfiltered.
            return await context.Set<T>()
                .AsNoTracking()
                .ApplySearch(pagination)
                .ApplySort(pagination)
                .PaginateObjects(pagination, cancellationToken);
        }



        public async Task<PaginatedResult<T>> GetByPredicate(System.Linq.Expressions.Expression<Func<T, bool>> predicate, QueryOptions? pagination, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // The predicate is applied before the search, so the in-memory search step only loads
            // rows that already satisfy it.
            return await context.Set<T>()
                .AsNoTracking()
                .Where(predicate)
                .ApplySearch(pagination)
                .ApplySort(pagination)
                .PaginateObjects(pagination, cancellationToken);
        }



        public async Task<T?> GetSingleByPredicate(System.Linq.Expressions.Expression<Func<T, bool>> predicate, CancellationToken cancellationToken)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            // No ordering is applied, so when several rows match, which one comes back is up to
            // the database.
            return await context.Set<T>().AsNoTracking().Where(predicate).FirstOrDefaultAsync(cancellationToken);
        }
    }

}
