/*
 * Reads and writes ArchiveScanResult rows in the FilesDbContext. Each method creates its own
 * short-lived context from the injected factory and disposes it before returning, so calls share
 * no tracked state and can run in any order. Reads return detached entities. Inserts go through
 * the change tracker and SaveChangesAsync. Updates and deletes run against rows filtered by Id,
 * through extensions that receive the tenant provider, and each write returns true when at least
 * one row was affected.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using System.Linq.Expressions;
using DbContext = jalridex.mdss.database.common.FilesDbContext;

namespace Mddso.Common.Data.Repositories.Mdss
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
    internal class ArchiveCoreScanResultRepository : IArchiveCoreScanResultRepository
    {
        /// <summary>
        /// Creates a new context for every call; the repository never keeps a context between
        /// methods.
        /// </summary>
        private readonly IDbContextFactory<DbContext> _contextFactory;
        /// <summary>
        /// Reads and inserts don't use this; it is only passed to the update and delete extensions.
        /// </summary>
        private readonly ITenantProvider _tenantProvider;

        public ArchiveCoreScanResultRepository(IDbContextFactory<DbContext> contextFactory, ITenantProvider tenantProvider)
        {
            _contextFactory = contextFactory;
            _tenantProvider = tenantProvider;
        }

        public async Task<ArchiveScanResult> GetById(string id, CancellationToken cancellationToken = default)
        {
            // The context is new, so FindAsync has no cached entity to return and always queries
            // by primary key. It returns null when no row has this id, and the entity is left
            // detached once the context is disposed.
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
      
            return await objectsDbContext.ArchiveScanResults.FindAsync(new object[] { id }, cancellationToken);
        }

        public async Task<IEnumerable<ArchiveScanResult>> GetByScanResultIdAndParentId(string scanResultId, string parentId, int start, int count,
            CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);

            return await objectsDbContext.ArchiveScanResults
                .AsNoTracking()
                .OrderBy(a => a.Id)
                .Where(a => Equals(parentId, a.ParentId) && Equals(scanResultId, a.ScanResultId)).Skip(start).Take(count)
                .ToListAsync(cancellationToken);
        }

        public async Task<bool> Add(ArchiveScanResult archiveScanResult, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
      
            objectsDbContext.ArchiveScanResults.Add(archiveScanResult);
            int result = await objectsDbContext.SaveChangesAsync(cancellationToken);
            // SaveChangesAsync returns the number of rows written, so a successful single insert
            // yields true; a failed save throws rather than returning false.
            return result > 0;
        }

        public async Task<bool> AddRange(IEnumerable<ArchiveScanResult> archiveScanResults, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
      
            objectsDbContext.ArchiveScanResults.AddRange(archiveScanResults);
            int result = await objectsDbContext.SaveChangesAsync(cancellationToken);
            // An empty sequence writes nothing, so the result is false.
            return result > 0;
        }

        public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<ArchiveScanResult>, SetPropertyCalls<ArchiveScanResult>>> updateDefinition, 
            CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);

            int numberOfChanges = await objectsDbContext.ArchiveScanResults
                .Where(o => o.Id == id)
                .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        
            // False when no row matched this id or the extension reported no change.
            return numberOfChanges > 0;
        }

        public async Task<bool> DeleteById(string id, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);

            int numberOfChanges = await objectsDbContext.ArchiveScanResults
                .Where(o => o.Id == id)
                .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        
            return numberOfChanges > 0;
        }
    }
}
