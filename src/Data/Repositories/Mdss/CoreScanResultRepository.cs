/*
 * Stores and queries CoreScanResult rows in the ScanResults set of the FilesDbContext. Each method
 * opens a fresh context from the factory and disposes it on return, so nothing is tracked across
 * calls. Lookups by object identity treat the "last" result as the one with the greatest Id, so
 * they depend on Id ordering rather than on LastUpdated. Inserts use SaveChangesAsync, while
 * updates and deletes by Id go through extensions that take the tenant provider, and each write
 * returns true only when a row was affected.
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
    internal class CoreScanResultRepository : ICoreScanResultRepository
    {
        private readonly IDbContextFactory<DbContext> _contextFactory;
        private readonly ITenantProvider _tenantProvider;

        public CoreScanResultRepository(IDbContextFactory<DbContext> contextFactory, ITenantProvider tenantProvider)
        {
            _contextFactory = contextFactory;
            _tenantProvider = tenantProvider;
        }

        public async Task<bool> Add(CoreScanResult coreScanResult, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
      
            objectsDbContext.ScanResults.Add(coreScanResult);
            int result = await objectsDbContext.SaveChangesAsync(cancellationToken);
            return result > 0;
        }

        public async Task<CoreScanResult> GetLastByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
      
            return await objectsDbContext.ScanResults
                .AsNoTracking()
                .OrderByDescending(o => o.Id)
                .Where(o => o.ObjectIdentityId == objectIdentityId).FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<CoreScanResult>, SetPropertyCalls<CoreScanResult>>> updateDefinition,
            CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);

            int numberOfChanges = await objectsDbContext.ScanResults
                .Where(o => o.Id == id)
                .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        
            // False when no row has this id or the extension reported no change.
            return numberOfChanges > 0;
        }

        public async Task<bool> DeleteById(string scanResultId, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);

            int numberOfChanges = await objectsDbContext.ScanResults
                .Where(o => o.Id == scanResultId)
                .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        
            // False when nothing was deleted for this id, for example when the row does not exist.
            return numberOfChanges > 0;
        }

        public async Task<CoreScanResultHeader> GetLastHeaderByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);
      
            return await objectsDbContext.ScanResults
                .OrderByDescending(o => o.Id)
                .Where(o => o.ObjectIdentityId == objectIdentityId)
                .Select(o => new CoreScanResultHeader(o.Id, o.LastUpdated, o.ScanInstanceUrl))
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<CoreScanResult> GetById(string id, CancellationToken cancellationToken = default)
        {
            await using DbContext objectsDbContext = await _contextFactory.CreateDbContextAsync(cancellationToken: cancellationToken);

            // Unlike FindAsync this always issues a query, and AsNoTracking yields a detached
            // entity, or null when the id is absent.
            return await objectsDbContext.ScanResults.AsNoTracking().FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        }
    }
}
