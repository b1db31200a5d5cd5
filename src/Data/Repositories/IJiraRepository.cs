/*
 * Declares storage calls for Jira entities: create, lookups by id or name that may return null,
 * listing, delete, and a column-level update.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

public interface IJiraRepository
{
    Task Create(Jira jira, CancellationToken cancellationToken = default);
    Task<Jira?> GetById(string id, CancellationToken cancellationToken = default);
    Task<Jira?> GetByName(string name, CancellationToken cancellationToken = default);
    Task<List<Jira>> GetAll(CancellationToken cancellationToken = default);
    /// <summary>
    /// The update is a SetPropertyCalls expression, the form EF Core's ExecuteUpdate takes, so
    /// callers set chosen columns instead of passing a whole entity.
    /// </summary>
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<Jira>, SetPropertyCalls<Jira>>> update,
        CancellationToken cancellationToken = default);

    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
