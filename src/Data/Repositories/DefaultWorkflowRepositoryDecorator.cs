/*
 * Wraps another IWorkflowRepository and forwards every call to it unchanged, except for requests
 * about the default workflow id. For that id, GetById returns a workflow built by
 * Workflow.CreateDefaultWorkflow() instead of querying the wrapped repository, and ExistsInDb
 * reports false. The wrapped repository passed to the constructor is the only state.
 */
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using System.Linq.Expressions;

namespace Mddso.Common.Data.Repositories;

internal sealed class DefaultWorkflowRepositoryDecorator : IWorkflowRepository
{
    /// <summary>
    /// Receives every call that is not intercepted for the default workflow id; it is assigned once
    /// in the constructor.
    /// </summary>
    private readonly IWorkflowRepository _workflowRepository;

    public DefaultWorkflowRepositoryDecorator(IWorkflowRepository workflowRepository)
    {
        _workflowRepository = workflowRepository;
    }

    public Task<bool> Create(Workflow workflow, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.Create(workflow, cancellationToken);
    }

    /// <summary>
    /// No default-id check here, so deleting or updating the default id goes straight to the
    /// wrapped repository.
    /// </summary>
    public Task<int> DeleteById(string workflowId, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.DeleteById(workflowId, cancellationToken);
    }

    public Task<List<Workflow>> GetAll(bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.GetAll(includeDeleted, cancellationToken);
    }

    public Task<List<Workflow>> GetAll(QueryOptions queryOptions, bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.GetAll(queryOptions, includeDeleted, cancellationToken);
    }

    public Task<int> CountAll(bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.CountAll(includeDeleted, cancellationToken);
    }

    public Task<Workflow?> GetById(string workflowId, CancellationToken cancellationToken = default)
    {
        // The default id never reaches the wrapped repository. Callers get a non-null workflow for
        // it from a completed task, whether or not a stored row exists.
        if (workflowId == WorkflowConstants.DefaultWorkflowId)
        {
            return Task.FromResult<Workflow?>(Workflow.CreateDefaultWorkflow());
        }
        return _workflowRepository.GetById(workflowId, cancellationToken);
    }

    public Task<bool> ExistsInDb(string workflowId, CancellationToken cancellationToken = default)
    {
        // Reports false because the default workflow is built in code rather than read from
        // storage. As a result, GetById(default id) returns a workflow while ExistsInDb(default
        // id) returns false.
        if (workflowId == WorkflowConstants.DefaultWorkflowId)
        {
            return Task.FromResult(false);
        }
        return _workflowRepository.ExistsInDb(workflowId, cancellationToken);
    }

    public Task<bool> IsJiraIdInUse(string jiraId, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.IsJiraIdInUse(jiraId, cancellationToken);
    }

    public Task<bool> UpdateById(string workflowId, Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> update, bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.UpdateById(workflowId, update, includeDeleted, cancellationToken);
    }

    public Task<bool> UpdateById(string workflowId, Workflow workflow, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.UpdateById(workflowId, workflow, cancellationToken);
    }
    public Task<bool> IsTeamsIdInUse(string teamsId, CancellationToken cancellationToken = default)
    {
        return _workflowRepository.IsTeamsIdInUse(teamsId, cancellationToken);
    }
}
