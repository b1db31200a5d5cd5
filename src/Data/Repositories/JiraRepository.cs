/*
 * Stores and queries Jira records, opening a new database context from the factory for every call
 * and disposing it when the call ends, so no tracked state carries between calls. Reads use
 * no-tracking queries. Update and delete each run as one set-based statement filtered by Id and
 * report whether any row was hit. Updates go through an audited path that receives the tenant
 * provider.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using System.Linq.Expressions;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories
{
    public sealed class JiraRepository : IJiraRepository
    {
        private readonly IDbContextFactory<DbContext> _contextFactory;
        /// <summary>
        /// Passed only to the audited update; reads, create and delete never use it.
        /// </summary>
        private readonly ITenantProvider _tenantProvider;

        public JiraRepository(IDbContextFactory<DbContext> contextFactory, ITenantProvider tenantProvider)
        {
            _contextFactory = contextFactory;
            _tenantProvider = tenantProvider;
        }

        public async Task Create(Jira jira, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            context.Jira.Add(jira);
            // Add only stages the entity, and nothing reaches the database until SaveChangesAsync
            // runs, so a duplicate key or constraint failure surfaces here as an exception.
            await context.SaveChangesAsync(cancellationToken);
        }

        public async Task<Jira?> GetById(string id, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await context.Jira
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
        }

        public async Task<Jira?> GetByName(string name, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await context.Jira
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Name == name, cancellationToken);
        }

        public async Task<List<Jira>> GetAll(CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            return await context.Jira
                .AsNoTracking()
                .OrderBy(x => x.Name)
                .ToListAsync(cancellationToken);
        }

        public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<Jira>, SetPropertyCalls<Jira>>> update, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            var affected = await context.Jira
                .Where(x => x.Id == id)
                .ExecuteAuditedUpdateAsync(update, _tenantProvider, cancellationToken);
            // The affected row count is 0 when no Jira has this id, which becomes false instead of
            // an exception; the entity is never loaded into the context.
            return affected > 0;
        }

        public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
            var affected = await context.Jira
                .Where(x => x.Id == id)
                .ExecuteDeleteAsync(cancellationToken);
            return affected > 0;
        }
    }
}
