/*
 * Reads and writes users together with their per-user extension rows. Each public method opens a
 * fresh context from the factory and disposes it before returning. Reads filter the User set first
 * and then pass it through Projection, which joins each user to its UserExt row to build a
 * UserComposite. Writes add the extension row through change tracking, or run set-based update and
 * delete statements directly against the database. Update operations also receive the tenant
 * provider. Because reads use an inner join, a user appears in results only after CreateExt has
 * stored its extension row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Data.Composites;
using DbContext = Mddso.Common.Data.Contexts.DbContext;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;
using System.Linq.Expressions;

namespace Mddso.Common.Data.Repositories;

public sealed class UserRepository : IUserRepository
{
    /// <summary>
    /// A new context is created for every call, so no tracked entities or context state carry over
    /// between methods.
    /// </summary>
    private readonly IDbContextFactory<DbContext> _contextFactory;
    /// <summary>
    /// Used only for the audited update calls in UpdateCore and UpdateExt.
    /// </summary>
    private readonly ITenantProvider _tenantProvider;

    public UserRepository(IDbContextFactory<DbContext> contextFactory, ITenantProvider tenantProvider)
    {
        _contextFactory = contextFactory;
        _tenantProvider = tenantProvider;
    }

    // ================================================================
    // Composite projection
    // ================================================================

    private static IQueryable<UserComposite> Projection(DbContext context, IQueryable<User>? users = null)
    {
        // When no pre-filtered query is given, the projection covers every user.
        users ??= context.Set<User>()
            .AsNoTracking();

        // This is an inner join on UserId. A user with no UserExt row is left out, and a user with
        // two extension rows yields two composites.
        return users
            .Join(
                context.UserExt.AsNoTracking(),
                x => x.Id,
                e => e.UserId,
                (x, e) => new UserComposite(
                    x.Id,
                    x.FullName,
                    x.UserName,
                    x.Email,
                    x.Role,
                    x.SsoUserId,
                    e.ShowTutorial,
                    x.IncrementalLoginDelay,
                    x.FailedLoginDate,
                    x.PasswordHash,
                    x.PasswordSalt,
                    x.PasswordHashAlgorithm
                )
            );
    }

    // ================================================================
    // Write operations
    // ================================================================

    public async Task<bool> CreateExt(User user, bool showTutorial = true, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Writes only the extension row keyed by user.Id; the User row itself is not saved here.
        context.UserExt.Add(new UserExt { UserId = user.Id, ShowTutorial = showTutorial });
        var rows = await context.SaveChangesAsync(cancellationToken);
        // True when SaveChanges reports at least one written row.
        return rows > 0;
    }

    public async Task<bool> UpdateCore(
        string id,
        Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> update,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Runs as a single update statement without loading the entity. The result is false when
        // no user has this id.
        int rows = await context.Set<User>()
            .Where(x => x.Id == id)
            .ExecuteAuditedUpdateAsync(update, _tenantProvider, cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// Forwards to UpdateCore with the same arguments.
    /// </summary>
    public Task<bool> Update(
        string id,
        Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> update,
        CancellationToken cancellationToken = default)
        => UpdateCore(id, update, cancellationToken);

    /// <summary>
    /// For example, SetShowTutorial("u1", false) sets ShowTutorial to false on UserExt rows whose
    /// UserId is "u1".
    /// </summary>
    public Task<bool> SetShowTutorial(string userId, bool value, CancellationToken cancellationToken = default)
        => UpdateExt(userId, calls => calls.SetProperty(x => x.ShowTutorial, value), cancellationToken);

    public async Task<bool> UpdateExt(
        string userId,
        Expression<Func<SetPropertyCalls<UserExt>, SetPropertyCalls<UserExt>>> update,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Rows are matched by UserId, the user's key, so callers pass the user id rather than an
        // extension row key.
        int rows = await context.UserExt
            .Where(x => x.UserId == userId)
            .ExecuteAuditedUpdateAsync(update, _tenantProvider, cancellationToken);
        return rows > 0;
    }

    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Deletes directly in the database, affecting only User rows with this id. The result is
        // false when nothing matched.
        int rows = await context.Set<User>()
            .Where(x => x.Id == id)
            .ExecuteDeleteAsync(cancellationToken);
        return rows > 0;
    }

    // ================================================================
    // Query operations
    // ================================================================

    public async Task<bool> Any(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Checks the User set alone with no join, so users lacking an extension row still count.
        return await context.Set<User>()
            .AsNoTracking()
            .AnyAsync(cancellationToken);
    }

    public async Task<UserComposite?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Filtering before the projection keeps the join limited to the matching user. The result
        // is null when the user or its extension row is missing.
        var users = context.Set<User>()
            .AsNoTracking()
            .Where(u => u.Id == id);

        return await Projection(context, users)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<UserComposite?> GetByUsername(string username, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // The equality is translated to SQL, so case handling follows the database's comparison
        // rules.
        var users = context.Set<User>()
            .AsNoTracking()
            .Where(u => u.UserName == username);

        return await Projection(context, users)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<UserComposite?> GetByEmail(string email, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // If several users share an email, the query applies no ordering, so which one comes back
        // is not fixed.
        var users = context.Set<User>()
            .AsNoTracking()
            .Where(u => u.Email == email);

        return await Projection(context, users)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<List<UserComposite>> GetAll(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Sorted by user name before projecting.
        var users = context.Set<User>()
            .AsNoTracking()
            .OrderBy(u => u.UserName);

        return await Projection(context, users)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<UserComposite>> GetAllWithRole(UserRole role, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Only users whose role equals the given value are included.
        var users = context.Set<User>()
            .AsNoTracking()
            .Where(u => u.Role == role)
            .OrderBy(u => u.UserName);

        return await Projection(context, users)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<UserComposite>> GetAllActiveUsers(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Users whose role is the enum's default value are treated as inactive and excluded.
        var users = context.Set<User>()
            .AsNoTracking()
            .Where(u => u.Role != default(UserRole))
            .OrderBy(u => u.UserName);

        return await Projection(context, users)
            .ToListAsync(cancellationToken);
    }
}
