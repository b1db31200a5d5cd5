using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Workflows are soft-deleted. Reads skip deleted rows unless includeDeleted is true.
/// </summary>
public interface IWorkflowRepository
{
    /// <summary>
    /// Get all workflows in the database
    /// </summary>
    /// <param name="includeDeleted">Include deleted workflows (normally these are not included)</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>List with all workflows</returns>
    Task<List<Workflow>> GetAll(bool includeDeleted = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all workflows in the database with pagination.
    /// The database handles the pagination, so this is supposed to be faster than fetching all workflows in the microservice and pagination in process memory
    /// </summary>
    /// <param name="queryOptions">Pagination options</param>
    /// <param name="includeDeleted">Include deleted workflows (normally these are not included)</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>List with all workflows respecting pagination</returns>
    Task<List<Workflow>> GetAll(QueryOptions queryOptions, bool includeDeleted = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Count all workflows in the database
    /// </summary>
    /// <param name="includeDeleted">Include deleted workflows (normally these are not included)</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>Number of workflows</returns>
    Task<int> CountAll(bool includeDeleted = false, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Get a workflow by its unique identifier
    /// </summary>
    /// <param name="workflowId">Workflow ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The workflow or null if not found</returns>
    Task<Workflow?> GetById(string workflowId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Check if a workflow exists
    /// </summary>
    /// <param name="workflowId">Workflow ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if the workflow exists</returns>
    Task<bool> ExistsInDb(string workflowId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Delete a workflow
    /// </summary>
    /// <param name="workflowId">Workflow ID</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>The number of workflows removed. If greater than zero, then success</returns>
    Task<int> DeleteById(string workflowId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Update a workflow
    /// </summary>
    /// <param name="workflowId">Workflow ID</param>
    /// <param name="update">Expression to update the workflow</param>
    /// <param name="includeDeleted"></param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if successful</returns>
    Task<bool> UpdateById(string workflowId, Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> update, bool includeDeleted = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// Whole-entity overload. Unlike the expression overload, it has no includeDeleted switch.
    /// </summary>
    Task<bool> UpdateById(string workflowId, [NotNull] Workflow workflow, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Create a new workflow
    /// </summary>
    /// <param name="workflow">Workflow entity</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>Success or not</returns>
    Task<bool> Create([NotNull] Workflow workflow, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Determine if the JIRA reference id is used by any workflow
    /// </summary>
    /// <param name="jiraId">The jira reference id</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if it is in use</returns>
    Task<bool> IsJiraIdInUse(string jiraId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Determine if the Teams webhook is used by any workflow
    /// </summary>
    /// <param name="teamsId">The teams webhook id</param>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    /// <returns>True if it is in use</returns>
    Task<bool> IsTeamsIdInUse(string teamsId, CancellationToken cancellationToken = default);
}
