/*
 * Reads, updates and deletes ObjectIdentity rows through Entity Framework Core. Every method
 * creates its own FilesDbContext from the factory and disposes it when done, so calls share no
 * tracked state. Reads are no-tracking and load each identity's actions. Updates and deletes run
 * as set-based statements, passing the tenant provider to the audited and tenant helpers, and the
 * bool results mean at least one row was affected.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class ObjectIdentityRepository : IObjectIdentityRepository
{
	private readonly IDbContextFactory<FilesDbContext> contextFactory;
	/// <summary>
	/// Used only by the update and tenant-delete helpers; the reads and the orphan cleanup don't
	/// pass it.
	/// </summary>
	private readonly ITenantProvider tenantProvider;

	public ObjectIdentityRepository(
		IDbContextFactory<FilesDbContext> contextFactory,
		ITenantProvider tenantProvider)
	{
		this.contextFactory = contextFactory;
		this.tenantProvider = tenantProvider;
	}

	/// <summary>
	/// Add also queues any entities attached to the identity, so true only means at least one row
	/// was inserted; a key clash throws from SaveChangesAsync instead of returning false.
	/// </summary>
	public async Task<bool> Add(
		ObjectIdentity objectIdentity,
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		dbContext.ObjectIdentity.Add(objectIdentity);

		var recordsAffected = await dbContext
			.SaveChangesAsync(cancellationToken);

		return recordsAffected > 0;
	}

	/// <summary>
	/// When several rows share the hash and processing type, the one with the greatest Id wins; Id
	/// is a string, so this follows text ordering, where 9 sorts above 10.
	/// </summary>
	public async Task<ObjectIdentity?> GetByObjectIdentityHash(
		string objectIdentityHash,
		ProcessingType processingType,
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		return await dbContext.ObjectIdentity
			.AsNoTracking()
			.Include(o => o.ObjectIdentityActions)
			.OrderByDescending(o => o.Id)
			.FirstOrDefaultAsync(o =>
					// ReSharper disable once EntityFramework.ClientSideDbFunctionCall
					Equals(o.ObjectIdentityHash, objectIdentityHash) && Equals(o.ProcessingType, processingType)
				, cancellationToken);
	}

	/// <summary>
	/// Without the processing-type filter, a hash stored under several types returns whichever row
	/// has the greatest Id.
	/// </summary>
	public async Task<ObjectIdentity?> GetByObjectIdentityHash(
		string objectIdentityHash,
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		return await dbContext.ObjectIdentity
			.AsNoTracking()
			.Include(o => o.ObjectIdentityActions)
			.OrderByDescending(o => o.Id)
			.FirstOrDefaultAsync(o =>
					// ReSharper disable once EntityFramework.ClientSideDbFunctionCall
					Equals(o.ObjectIdentityHash, objectIdentityHash)
				, cancellationToken);
	}

	public async Task<ObjectIdentity?> GetById(
		string identityId,
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		return await dbContext.ObjectIdentity
			.AsNoTracking()
			.Include(x => x.ObjectIdentityActions)
			.OrderByDescending(o => o.Id)
			.FirstOrDefaultAsync(o =>
					// ReSharper disable once EntityFramework.ClientSideDbFunctionCall
					Equals(o.Id, identityId)
				, cancellationToken);
	}

	/// <summary>
	/// Applies the caller's SetProperty chain in one UPDATE without loading the entity; false means
	/// no row was changed, such as for an unknown Id.
	/// </summary>
	public async Task<bool> Update(
		string identityId,
		Expression<Func<SetPropertyCalls<ObjectIdentity>, SetPropertyCalls<ObjectIdentity>>> updateDefinition,
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		var recordsAffected = await dbContext.ObjectIdentity
			.Where(o =>
					// ReSharper disable once EntityFramework.ClientSideDbFunctionCall
					o.Id == identityId
				)
			.ExecuteAuditedUpdateAsync(updateDefinition, tenantProvider, cancellationToken);

		return recordsAffected > 0;
	}

	/// <summary>
	/// Contains is translated into the DELETE's WHERE clause, so an empty id list matches nothing
	/// and returns false.
	/// </summary>
	public async Task<bool> DeleteByIds(
		IEnumerable<string> objectIdentityIds,
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		var recordsAffected = await dbContext.ObjectIdentity
			.Where(o => objectIdentityIds.Contains(o.Id))
			.ExecuteTenantDeleteAsync(tenantProvider, cancellationToken);

		return recordsAffected > 0;
	}

	/// <summary>
	/// The one context stays open across all pages and is disposed only when the caller finishes or
	/// abandons the enumeration.
	/// </summary>
	public async IAsyncEnumerable<IEnumerable<ObjectIdentity>> GetAllPaginated(
		int pageSize = 1000,
		[System.Runtime.CompilerServices.EnumeratorCancellation]
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		// With 2500 rows and pageSize 1000, pages hold 1000, 1000 and 500 rows, then the query at
		// offset 3000 returns nothing and ends the loop; a pageSize of 0 ends it at once.
		for (int offset = 0;; offset += pageSize)
		{
			var results = await dbContext.ObjectIdentity
				.AsNoTracking()
				.Include(o => o.ObjectIdentityActions)
				.OrderBy(o => o.Id)
				.Skip(offset)
				.Take(pageSize)
				.ToListAsync(cancellationToken);

			if (results.Count == 0)
				break;

			yield return results;
		}
	}

	public async Task<bool> DeletePaginated(
		Expression<Func<ObjectIdentity, bool>> filterDefinition,
		string scanId,
		int pageSize = 1000,
		CancellationToken cancellationToken = default)
	{
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		long totalDeletedCount = 0;
		int recordsAffected;
		do
		{
			// Checked between batches, so cancellation stops before the next DELETE; batches
			// already run are not undone here.
			cancellationToken.ThrowIfCancellationRequested();

			// Because the table is constantly updated, we can't only delete a batch of records using the Skip method
			recordsAffected = await dbContext.ObjectIdentity
				.Where(filterDefinition)
				.OrderBy(i => i.Id)
				.Skip(0)
				.Take(pageSize)
				.ExecuteTenantDeleteAsync(tenantProvider, cancellationToken);

			// Only the first pass with zero rows logs the nothing-deleted message; a later batch
			// that finds nothing after a full batch ends the loop below.
			var haveRecordsBeenAffected = recordsAffected > 0 || totalDeletedCount > 0;
			if (!haveRecordsBeenAffected)
			{
				Log.Information("No file identities were cleaned up for scan {ScanId}", scanId);
				return haveRecordsBeenAffected;
			}

			// With pageSize 1000 and 2300 matches, passes delete 1000, 1000 and 300, stopping at
			// the short batch; with exactly 2000, a third pass deletes 0 and ends the loop without
			// the early return.
			totalDeletedCount += recordsAffected;
		} while (recordsAffected >= pageSize);

		Log.Information("Cleaned up files for scan {ScanId}. Total deleted count: {TotalDeletedCount}",
			scanId, totalDeletedCount);

		return totalDeletedCount > 0;
	}

	/// <summary>
	/// Deletes object identities that no longer have any files referencing them.
	/// Uses batched deletion with SKIP LOCKED to allow concurrency with file creation.
	/// </summary>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>The total number of deleted orphaned object identities.</returns>
	public async Task<int> DeleteOrphanedObjectIdentities(
		CancellationToken cancellationToken = default)
	{
		// ExecuteSqlInterpolatedAsync sends batchSize as a SQL parameter, and each pass deletes up
		// to 500 identities that no files row references.
		const int batchSize = 500;
		await using var dbContext = await contextFactory
			.CreateDbContextAsync(cancellationToken);

		int totalDeleted = 0;
		int deletedInBatch;

		do
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Rows locked elsewhere are skipped, not waited on, so some orphans may remain after
			// this run; 1200 unlocked orphans are removed as 500, 500 and 200.
			deletedInBatch = await dbContext.Database
				.ExecuteSqlInterpolatedAsync(
					$"""
					DELETE FROM object_identity
					WHERE "Id" IN (
					    SELECT oi."Id"
					    FROM object_identity oi
					    WHERE NOT EXISTS (
					        SELECT 1 FROM files f 
					        WHERE f."ObjectIdentityId" = oi."Id"
					    )
					    LIMIT {batchSize}
					    FOR UPDATE SKIP LOCKED
					)
					""",
					cancellationToken);

			totalDeleted += deletedInBatch;

			// Empty batches aren't logged, so a run with no orphans writes no entry.
			if (deletedInBatch > 0)
			{
				Log.Information(
					"Deleted {DeletedInBatch} orphaned object identities (total: {TotalDeleted})",
					deletedInBatch,
					totalDeleted);
			}
		} while (deletedInBatch == batchSize); // Continue if we deleted a full batch, there might be more

		return totalDeleted;
	}
}
