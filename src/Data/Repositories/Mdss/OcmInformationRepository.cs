/*
 * Reads and writes OcmInformation rows through a CommonDbContext that each method creates and
 * disposes.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class OcmInformationRepository : IOcmInformationRepository
{
	private readonly IDbContextFactory<CommonDbContext> contextFactory;

	public OcmInformationRepository(IDbContextFactory<CommonDbContext> contextFactory)
	{
		this.contextFactory = contextFactory;
	}

	/// <summary>
	/// Returns the row with the greatest Id, untracked, or null when the table is empty.
	/// </summary>
	public async Task<OcmInformation?> GetFirst(CancellationToken cancellationToken = default)
	{
		await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

		return await context.OcmInformation
			.AsNoTracking()
			.OrderByDescending(r => r.Id)
			.FirstOrDefaultAsync(cancellationToken);
	}

	public async Task<bool> Update(OcmInformation ocmInformation, CancellationToken cancellationToken = default)
	{
		await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

		// Update attaches the entity as modified, so SaveChangesAsync writes all its columns; if
		// no row has its key, EF Core throws a concurrency exception rather than returning false.
		context.OcmInformation.Update(ocmInformation);
		var recordsAffected = await context.SaveChangesAsync(cancellationToken);

		return recordsAffected > 0;
	}
}
