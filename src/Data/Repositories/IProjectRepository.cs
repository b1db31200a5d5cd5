/*
 * Declares storage calls for projects: lookup by id, listing, create, delete and two update forms.
 * It also declares calls that attach or detach sets of workflow ids and storage ids. Every write
 * call returns a bool.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

public interface IProjectRepository
{
    Task<Project?> GetById(string id, CancellationToken cancellationToken = default);
    Task<List<Project>> GetAll(CancellationToken cancellationToken = default);
    Task<bool> Create(Project project, CancellationToken cancellationToken = default);
    /// <summary>
    /// Of the two Update overloads, this one takes a whole Project; the next takes a
    /// SetPropertyCalls expression that sets chosen columns.
    /// </summary>
    Task<bool> Update(string projectId, Project project, CancellationToken cancellationToken = default);
    Task<bool> Update(string projectId, Expression<Func<SetPropertyCalls<Project>, SetPropertyCalls<Project>>> update, CancellationToken cancellationToken = default);
    Task<bool> Delete(string projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Attach and detach take an enumerable of ids, so one call links or unlinks a whole set.
    /// </summary>
    Task<bool> AttachWorkflows(string projectId, IEnumerable<string> workflowIds, CancellationToken cancellationToken = default);
    
    Task<bool> DetachWorkflows(string projectId, IEnumerable<string> workflowIds, CancellationToken cancellationToken = default);
    
    Task<bool> AttachStorages(string projectId, IEnumerable<string> storageIds, CancellationToken cancellationToken = default);
    
    Task<bool> DetachStorages(string projectId, IEnumerable<string> storageIds, CancellationToken cancellationToken = default);
}
