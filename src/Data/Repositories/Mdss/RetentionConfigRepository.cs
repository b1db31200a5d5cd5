/*
 * Reads, updates and inserts rows of the RetentionsConfig table, opening a separate factory-made
 * context for each call.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class RetentionConfigRepository(IDbContextFactory<CommonDbContext> contextFactory)
    : IRetentionConfigRepository
{
    /// <summary>
    /// Picks the row with the highest Id rather than the earliest one, returning null if no rows
    /// exist. AsNoTracking detaches the result from the context.
    /// </summary>
    public async Task<RetentionConfig> GetFirst(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.RetentionsConfig
            .AsNoTracking()
            .OrderByDescending(r => r.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// The detached entity is attached with every column flagged modified, so the whole row is
    /// rewritten. The result is true if SaveChanges wrote anything.
    /// </summary>
    public async Task<bool> Update(RetentionConfig updatedRetentionConfig, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        context.RetentionsConfig.Update(updatedRetentionConfig);
        var affected = await context.SaveChangesAsync(cancellationToken);

        return affected > 0;
    }

    /// <summary>
    /// Inserts the entity as a new row and reports success as a nonzero save count.
    /// </summary>
    public async Task<bool> Add(RetentionConfig retentionConfig, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        context.RetentionsConfig.Add(retentionConfig);
        var affected = await context.SaveChangesAsync(cancellationToken);

        return affected > 0;
    }
}
