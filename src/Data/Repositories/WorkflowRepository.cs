using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Each method creates and disposes its own context from the factory, so no tracked state is shared
/// between calls and the repository can be used concurrently.
/// </summary>
public sealed class WorkflowRepository : IWorkflowRepository
{
    private readonly IDbContextFactory<DbContext> _contextFactory;
    private readonly ITenantProvider _tenantProvider;

    public WorkflowRepository(IDbContextFactory<DbContext> contextFactory, ITenantProvider tenantProvider)
    {
        _contextFactory = contextFactory;
        _tenantProvider = tenantProvider;
    }

    public async Task<bool> Create(Workflow workflow, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        context.Workflow.Add(workflow);
        var result = await context.SaveChangesAsync(cancellationToken);

        // This is true when at least one row was written. SaveChangesAsync throws rather than
        // returning 0 if the insert fails, for example on a duplicate key.
        return result > 0;
    }

    public async Task<Workflow?> GetById(string workflowId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Workflow
            .AsNoTracking()
            .FirstOrDefaultAsync(w => w.Id == workflowId, cancellationToken);
    }

    public async Task<bool> ExistsInDb(string workflowId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Workflow
            .AsNoTracking()
            .AnyAsync(w => w.Id == workflowId, cancellationToken);
    }

    public async Task<List<Workflow>> GetAll(bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var query = context.Workflow.AsNoTracking();
        if (!includeDeleted)
        {
            // Soft-deleted workflows are excluded unless the caller asks for them. GetById and
            // ExistsInDb apply no such filter and do match deleted rows.
            query = query.Where(w => !w.Deleted);
        }

        return await query.OrderBy(w => w.Name).ToListAsync(cancellationToken);
    }

    public async Task<List<Workflow>> GetAll(QueryOptions queryOptions, bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var query = context.Workflow.AsNoTracking();
        if (!includeDeleted)
        {
            query = query.Where(w => !w.Deleted);
        }

        // Ordering by Name gives Skip/Take a defined order. Workflows with equal names have no
        // tie-breaker, so their relative order across pages is not fixed.
        var orderedQuery = query.OrderBy(w => w.Name);

        // Without a page size the full ordered list is returned and Skip is ignored.
        if (!queryOptions.PageSize.HasValue)
        {
            return await orderedQuery.ToListAsync(cancellationToken);
        }

        // With a page size, for example Skip = 20 and PageSize = 10, rows 21 to 30 of the
        // name-sorted list are returned.
        return await orderedQuery
            .Skip(queryOptions.Skip)
            .Take(queryOptions.PageSize.Value)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int> CountAll(bool includeDeleted = false, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.Workflow.AsNoTracking();
        if (!includeDeleted)
        {
            query = query.Where(w => !w.Deleted);
        }

        return await query.CountAsync(cancellationToken);
    }

    public async Task<int> DeleteById(string workflowId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // This removes the row physically, whether or not it is flagged Deleted, and returns the
        // number of rows removed, which is 0 for an unknown id.
        return await context.Workflow
            .Where(w => w.Id == workflowId)
            .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task<bool> UpdateById(
        string workflowId,
        System.Linq.Expressions.Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> update,
        bool includeDeleted = false,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.Workflow.Where(w => w.Id == workflowId);

        if (!includeDeleted)
        {
            // By default soft-deleted workflows are left unchanged and the result is false, as if
            // the id did not exist.
            query = query.Where(w => !w.Deleted);
        }

        // The update runs as a single set-based statement without loading the entity, so the
        // context's change tracking is bypassed and the tenant provider is handed to the audited
        // update instead.
        var updatedRecords = await query.ExecuteAuditedUpdateAsync(update, _tenantProvider, cancellationToken);

        return updatedRecords > 0;
    }

    /// <summary>
    /// Updates a workflow's main properties from an entity object, ignoring child collections.
    /// </summary>
    /// <param name="workflowId">The ID of the workflow to update.</param>
    /// <param name="workflow">The source entity containing properties to update.</param>
    /// <param name="cancellationToken">A token to cancel the asynchronous operation.</param>
    /// <returns>True if the workflow was found and updated; otherwise, false.</returns>
    public async Task<bool> UpdateById(string workflowId, Workflow workflow, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Unlike the expression overload, this one never touches soft-deleted rows, so a deleted
        // workflow returns false here.
        var query = context.Workflow.Where(w => w.Id == workflowId && !w.Deleted);

        // construct the SetProperty calls from the entity
        // We never want to overwrite the relational properties like Remediations since those are shared by other workflows
        var updatedRecords = await query.ExecuteAuditedUpdateAsync(calls => calls
            .SetProperty(w => w.Name, workflow.Name)
            .SetProperty(w => w.Description, workflow.Description)
            .SetProperty(w => w.ScanConfigurationId, workflow.ScanConfigurationId)
            .SetProperty(w => w.BlockedFileDefinition, workflow.BlockedFileDefinition)
            .SetProperty(w => w.FileDiscoveryFilterConfiguration, workflow.FileDiscoveryFilterConfiguration)
            .SetProperty(w => w.FileRemediations, workflow.FileRemediations)
            .SetProperty(w => w.CrossDomainTransfer, workflow.CrossDomainTransfer),
            _tenantProvider, cancellationToken);

        return updatedRecords > 0;
    }

    /// <summary>
    /// Checks if a Jira ID is already associated with an enabled remediation of a non-deleted workflow.
    /// </summary>
    /// <param name="jiraId">The Jira ID to check.</param>
    /// <param name="cancellationToken">A token to cancel the asynchronous operation.</param>
    /// <returns>True if the Jira ID is in use by a workflow; otherwise, false.</returns>
    public async Task<bool> IsJiraIdInUse(string jiraId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Project to an anonymous type to load only the data we need.
        var workflowsWithRemediations = await context.Workflow
            .AsNoTracking()
            .Where(w => !w.Deleted && w.Remediations != null)
            .Select(w => new { w.Id, w.Remediations })
            .ToListAsync(cancellationToken);

        // Filtering by JiraRemediation type, JiraId and IsEnabled happens in memory after every
        // non-deleted workflow's Remediations has been loaded, so cost grows with the total number
        // of workflows and remediations. A disabled remediation carrying the same JiraId does not
        // count as in use.
        return workflowsWithRemediations
            .Any(w => w.Remediations.OfType<JiraRemediation>().Any(j => j.JiraId == jiraId && j.IsEnabled));
    }

    /// <summary>
    /// Checks if a Teams ID is already associated with an enabled remediation of a non-deleted workflow.
    /// </summary>
    /// <param name="teamsId">The Teams ID to check.</param>
    /// <param name="cancellationToken">A token to cancel the asynchronous operation.</param>
    /// <returns>True if the Teams ID is in use by a workflow; otherwise, false.</returns>
    public async Task<bool> IsTeamsIdInUse(string teamsId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Project to an anonymous type to load only the data we need.
        var workflowsWithRemediations = await context.Workflow
            .AsNoTracking()
            .Where(w => !w.Deleted && w.Remediations != null)
            .Select(w => new { w.Id, w.Remediations })
            .ToListAsync(cancellationToken);

        // Filtering by TeamsRemediation type, TeamsId and IsEnabled happens in memory after
        // loading the Remediations of every non-deleted workflow. Only enabled remediations count,
        // and the match is exact string equality.
        return workflowsWithRemediations
            .Any(w => w.Remediations.OfType<TeamsRemediation>().Any(t => t.TeamsId == teamsId && t.IsEnabled));
    }
}
