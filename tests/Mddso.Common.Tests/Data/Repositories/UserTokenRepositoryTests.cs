/*
 * Checks the user and auth-token repositories under a new tenant per test. Users are inserted as
 * core rows through the database context, and the repository then adds its extension rows. The
 * reads show which users appear, depending on whether they have an extension and which role they
 * hold. The token test traces which token counts as a user's current one as expiry times change.
 */
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;

namespace Mddso.Common.Tests.Data.Repositories;

public class UserTokenRepositoryTests
{
    private static readonly UserRole Admin = (UserRole)1;

    // The scan engine owns "users", so the core rows go in through the context.
    private static async Task<User> AddUser(RepositoryHost host, string name, UserRole role)
    {
        // UserName and Email get Guid parts so repeated runs against the shared database never
        // collide; FullName keeps the plain name.
        var user = new User { Id = RepositoryHost.NewId(), FullName = name, UserName = $"{name}-{Guid.NewGuid():N}", Email = $"{Guid.NewGuid():N}@x", Role = role };
        await using var context = host.Context();
        context.User.Add(user);
        await context.SaveChangesAsync();
        return user;
    }

    [Fact]
    public async Task Users_are_read_with_their_extension_and_the_tutorial_flag_is_set()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var users = host.Get<IUserRepository>();
        var admin = await AddUser(host, "b-admin", Admin);
        var inactive = await AddUser(host, "a-inactive", UserRole.Inactive);
        // This user gets no extension row and is absent from every list below, though it holds the
        // Admin role.
        await AddUser(host, "c-no-extension", Admin);

        Assert.True(await users.CreateExt(admin, showTutorial: false));
        Assert.True(await users.CreateExt(inactive));
        Assert.True(await users.SetShowTutorial(admin.Id, true));
        Assert.True(await users.UpdateCore(admin.Id, calls => calls.SetProperty(u => u.FullName, "Boss")));

        var read = await users.GetByUsername(admin.UserName);
        Assert.Equal((admin.Id, "Boss", true), (read!.Id, read.FullName, read.ShowTutorial));
        Assert.Equal(admin.Id, (await users.GetByEmail(admin.Email))?.Id);
        Assert.Equal(inactive.Id, (await users.GetById(inactive.Id))?.Id);
        // The expected order follows the a- and b- prefixes of the user names; the inactive user
        // is listed by GetAll but left out by GetAllActiveUsers.
        Assert.Equal([inactive.Id, admin.Id], (await users.GetAll()).Select(u => u.Id));
        Assert.Equal([admin.Id], (await users.GetAllActiveUsers()).Select(u => u.Id));
        Assert.Equal([admin.Id], (await users.GetAllWithRole(Admin)).Select(u => u.Id));
        Assert.True(await users.Any());

        // An id with no user makes SetShowTutorial return false.
        Assert.False(await users.SetShowTutorial(RepositoryHost.NewId(), true));
        Assert.True(await users.Delete(inactive.Id));
        Assert.Null(await users.GetById(inactive.Id));
    }

    [Fact]
    public async Task The_newest_unexpired_token_is_the_users_token_and_expired_ones_are_listed()
    {
        var host = await RepositoryHost.ForNewTenantAsync();
        var tokens = host.Get<IAuthTokenRepository>();
        var userId = RepositoryHost.NewId();
        AuthToken Token(int hours) => new()
        {
            Id = RepositoryHost.NewId(), UserId = userId, TokenType = default, TokenString = Guid.NewGuid().ToString(), Expires = DateTime.UtcNow.AddHours(hours)
        };
        // Expiries of one hour ago, in one hour and in five hours: the newest unexpired token is
        // later, and only expired is listed as expired.
        var (expired, soon, later) = (Token(-1), Token(1), Token(5));
        foreach (var token in new[] { expired, soon, later })
        {
            await tokens.AddToken(token);
        }

        Assert.Equal(later.Id, (await tokens.GetTokenByUserId(userId))?.Id);
        Assert.Equal(soon.Id, (await tokens.GetTokenByTokenString(soon.TokenString))?.Id);
        Assert.Equal([expired.Id], (await tokens.GetAllExpiredByUserId(userId)).Select(t => t.Id));

        // Once later is moved two hours into the past, soon is the only unexpired token; after
        // soon is deleted none is left, so the lookup returns null.
        Assert.True(await tokens.UpdateToken(later.Id, calls => calls.SetProperty(t => t.Expires, DateTime.UtcNow.AddHours(-2))));
        Assert.Equal(soon.Id, (await tokens.GetTokenByUserId(userId))?.Id);
        Assert.True(await tokens.DeleteByTokenString(soon.TokenString));
        Assert.Null(await tokens.GetTokenByUserId(userId));
        Assert.True(await tokens.DeleteToken(expired.Id));
        Assert.False(await tokens.DeleteToken(expired.Id));
        // Only later remains at this point, so exactly one row is deleted.
        Assert.Equal(1, await tokens.DeleteAllByUserId(userId));
    }
}
