using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Each user is stored as a core User row plus a UserExt row. Core-only, ext-only and combined
/// updates are separate calls.
/// </summary>
public interface IUserRepository
{
    /// <summary>
    /// Create a new user
    /// </summary>
    /// <param name="user">User entity with its ext</param>
    /// <param name="showTutorial"></param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if successful</returns>
    Task<bool> CreateExt(User user, bool showTutorial = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update core
    /// </summary>
    /// <param name="id">User ID</param>
    /// <param name="update"></param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if the user was found and updated, false if not found</returns>
    Task<bool> UpdateCore(string id, Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> update,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Update ext
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <param name="update"></param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if the user was found and updated, false if not found</returns>
    Task<bool> UpdateExt(string userId,
        Expression<Func<SetPropertyCalls<UserExt>, SetPropertyCalls<UserExt>>> update,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Update core + ext
    /// </summary>
    /// <param name="id"></param>
    /// <param name="update"></param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns></returns>
    Task<bool> Update(string id,
        Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> update,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Set show tutorial
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <param name="value">Show tutorial</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if the user was found and updated, false if not found</returns>
    Task<bool> SetShowTutorial(string userId, bool value, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete a user
    /// </summary>
    /// <param name="id">User ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if successful</returns>
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Check if there is any user in the database
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if there is any user in the database</returns>
    Task<bool> Any(CancellationToken cancellationToken = default);

    /// <summary>
    /// Get a user by its unique identifier
    /// </summary>
    /// <param name="id">User ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The user or null if not found</returns>
    Task<UserComposite> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get a user by its username
    /// </summary>
    /// <param name="username">Username</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The user or null if not found</returns>
    Task<UserComposite?> GetByUsername(string username, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get a user by its email
    /// </summary>
    /// <param name="email">Email</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The user or null if not found</returns>
    Task<UserComposite?> GetByEmail(string email, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all users
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>All users</returns>
    Task<List<UserComposite>> GetAll(CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all users with a specific role
    /// </summary>
    /// <param name="role">Role</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>All users with the specified role</returns>
    Task<List<UserComposite>> GetAllWithRole(UserRole role, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all users that are not disabled
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>All users that are not disabled</returns>
    Task<List<UserComposite>> GetAllActiveUsers(CancellationToken cancellationToken = default);
}
