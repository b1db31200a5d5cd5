/*
 * Reads and writes the Onboarding table. Each call uses a fresh context from the factory, which is
 * disposed when the call ends.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class OnboardingRepository(IDbContextFactory<CommonDbContext> contextFactory)
    : IOnboardingRepository
{
    /// <summary>
    /// Orders by Id descending, so it returns the row with the largest Id, or null when the table
    /// is empty. The entity comes back untracked.
    /// </summary>
    public async Task<Onboarding> GetFirst(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Onboarding
            .AsNoTracking()
            .OrderByDescending(r => r.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Update attaches the passed entity as modified and writes all of its columns, which suits the
    /// untracked entity from GetFirst. Returns true when at least one row was saved.
    /// </summary>
    public async Task<bool> Update(Onboarding updatedOnboarding, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        context.Onboarding.Update(updatedOnboarding);
        var affected = await context.SaveChangesAsync(cancellationToken);

        return affected > 0;
    }

    public async Task<bool> Add(Onboarding onboarding, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        context.Onboarding.Add(onboarding);
        var affected = await context.SaveChangesAsync(cancellationToken);

        return affected > 0;
    }
}
