/*
 * Declares auth token storage keyed by user id, token string and record id: add, look up, list a
 * user's expired tokens, update in place, and delete a single token or all of a user's tokens.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

public interface IAuthTokenRepository
{
    public Task AddToken(AuthToken token, CancellationToken cancellationToken = default);

    public Task<AuthToken> GetTokenByUserId(string userId, CancellationToken cancellationToken = default);

    public Task<AuthToken> GetTokenByTokenString(string tokenString, CancellationToken cancellationToken = default);

    /// <summary>
    /// update is an EF Core setter expression made of SetProperty calls, naming the columns to
    /// change on the token with this id.
    /// </summary>
    public Task<bool> UpdateToken(
        string id,
        Expression<Func<SetPropertyCalls<AuthToken>, SetPropertyCalls<AuthToken>>> update,
        CancellationToken cancellationToken = default
    );

    public Task<bool> DeleteByTokenString(string tokenString, CancellationToken cancellationToken = default);

    public Task<List<AuthToken>> GetAllExpiredByUserId(string userId, CancellationToken cancellationToken = default);

    public Task<bool> DeleteToken(string id, CancellationToken cancellationToken = default);

    public Task<int> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default);
}
