using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// Generic interface for basic database operations with objects of type <see cref="T"/>
/// </summary>
/// <typeparam name="T">The object type</typeparam>
public interface IObjectRepository<T> where T : BaseObject, new()
{
    /// <summary>
    /// Create a new record of type <see cref="T"/> with the given properties
    /// </summary>
    /// <param name="obj">The record properties</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>A new instance of type <see cref="T"/></returns>
    Task<T> Create([NotNull] T obj, CancellationToken cancellationToken);
    
    /// <summary>
    /// Get an object by its unique identifier
    /// </summary>
    /// <param name="id">Item ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The object or null if not found</returns>
    Task<T?> GetById(string id, CancellationToken cancellationToken);
    
    /// <summary>
    /// Update an object
    /// </summary>
    /// <param name="obj">The object properties to update</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if successful</returns>
    Task<bool> Update([NotNull] T obj, CancellationToken cancellationToken);
    
    /// <summary>
    /// Delete an object
    /// </summary>
    /// <param name="id">Item ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if successful</returns>
    Task<bool> Delete(string id, CancellationToken cancellationToken);

    /// <summary>
    /// Retrieve all of type <see cref="T"/>
    /// </summary>
    /// <param name="pagination">Pagination options containing page number and page size</param>
    /// <param name="cancellationToken">Cancellation token for the asynchronous operation</param>
    /// <returns>List with all of type <see cref="T"/> for the requested page</returns>
    Task<PaginatedResult<T>> GetAll(QueryOptions? pagination = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieve all of type <see cref="T"/> that satisfy the given condition
    /// </summary>
    /// <param name="predicate">Lambda expression that takes a <see cref="T"/> and yields true if it complies with some condition</param>
    /// <param name="pagination">Pagination options containing page number and page size</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>A <see cref="List{T}"/> containing all of type <see cref="T"/> that satisfy <paramref name="predicate"/></returns>
    Task<PaginatedResult<T>> GetByPredicate(Expression<Func<T, bool>> predicate, QueryOptions pagination, CancellationToken cancellationToken);
    
    /// <summary>
    /// Get a single object of type <see cref="T"/> that satisfies the given condition
    /// </summary>
    /// <param name="predicate">Lambda expression that takes a <see cref="T"/> and yields true if it complies with some condition</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>A <see cref="List{T}"/> containing one element of type <see cref="T"/> that satisfy <paramref name="predicate"/></returns>
    Task<T?> GetSingleByPredicate(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken);
}
