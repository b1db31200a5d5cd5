/*
 * Stores, reads and removes auth token rows through a context factory. Each method opens its own
 * context and disposes it on return, so no tracked state carries over between calls and the
 * methods need no call order. Reads use AsNoTracking, and updates and deletes run as set-based
 * statements without loading entities first. Expiry is judged against UTC now, with each token
 * counted as either live or expired.
 */
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories;

public sealed class AuthTokenRepository : IAuthTokenRepository
{
    /// <summary>
    /// A factory rather than a single context, so each call gets a fresh, independent context.
    /// </summary>
    private readonly IDbContextFactory<Contexts.DbContext> _contextFactory;
    /// <summary>
    /// Used only by UpdateToken, which hands it to ExecuteAuditedUpdateAsync.
    /// </summary>
    private readonly ITenantProvider _tenantProvider;

    public AuthTokenRepository(IDbContextFactory<Contexts.DbContext> contextFactory, ITenantProvider tenantProvider)
    {
        _contextFactory = contextFactory;
        _tenantProvider = tenantProvider;
    }
    
    public async Task AddToken(AuthToken token, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        context.AuthToken.Add(token);
        await context.SaveChangesAsync(cancellationToken);
    }
    
    /// <summary>
    /// Returns the live token with the latest expiry. Example: with tokens expiring at 10:00 and
    /// 11:00, a call at 9:30 or at 10:30 returns the 11:00 token, and one at 11:30 returns null.
    /// Expires equal to now counts as expired here, matching the &lt;= test in
    /// GetAllExpiredByUserId.
    /// </summary>
    public async Task<AuthToken?> GetTokenByUserId(string userId, CancellationToken cancellationToken = default)
    {
        // Captured into a variable so EF sends it as a parameter, making the cutoff the
        // application's UTC clock rather than a database function.
        var now = DateTime.UtcNow;

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.AuthToken
            .AsNoTracking()
            .Where(t => t.UserId == userId && t.Expires > now)
            .OrderByDescending(t => t.Expires)
            .FirstOrDefaultAsync(cancellationToken);
    }
    
    /// <summary>
    /// No expiry filter, so an expired token is still returned; with duplicate strings the row
    /// picked is unspecified because there is no ordering.
    /// </summary>
    public async Task<AuthToken?> GetTokenByTokenString(string tokenString, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.AuthToken
            .AsNoTracking()
            .FirstOrDefaultAsync(t => t.TokenString == tokenString, cancellationToken);
    }

    /// <summary>
    /// The update expression is a chain of SetProperty calls; returns true when at least one row
    /// changed and false when the id matches nothing.
    /// </summary>
    public async Task<bool> UpdateToken(string id, 
        System.Linq.Expressions.Expression<Func<SetPropertyCalls<AuthToken>, SetPropertyCalls<AuthToken>>> update, 
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var result = await context.AuthToken
            .Where(x => x.Id == id)
            .ExecuteAuditedUpdateAsync(update, _tenantProvider, cancellationToken);

        return result > 0;
    }

    /// <summary>
    /// Removes every row with this token string, not just one; true when any row was deleted.
    /// </summary>
    public async Task<bool> DeleteByTokenString(string tokenString, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        
        var result = await context.AuthToken
            .Where(t => t.TokenString == tokenString)
            .ExecuteDeleteAsync(cancellationToken);

        return result > 0;
    }
    
    /// <summary>
    /// Tokens with Expires at or before now, oldest first; an empty list when the user has none.
    /// </summary>
    public async Task<List<AuthToken>> GetAllExpiredByUserId(string userId, CancellationToken cancellationToken = default)
    {
        var now = DateTime.UtcNow;
        
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.AuthToken
            .AsNoTracking()
            .Where(t => t.UserId == userId && t.Expires <= now)
            .OrderBy(t => t.Expires)
            .ToListAsync(cancellationToken);
    }
    
    public async Task<bool> DeleteToken(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        
        var result = await context.AuthToken
            .Where(t => t.Id == id)
            .ExecuteDeleteAsync(cancellationToken);

        return result > 0;
    }
    
    /// <summary>
    /// Returns how many rows were removed, which is 0 for an unknown user.
    /// </summary>
    public async Task<int> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        
        return  await context.AuthToken
            .Where(t => t.UserId == userId)
            .ExecuteDeleteAsync(cancellationToken);
    }
}
