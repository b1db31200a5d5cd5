/*
 * Reads and writes Project rows together with their workflow and storage link rows. Each method
 * opens its own short-lived context from the factory and disposes it on return, so no tracked
 * state carries over between calls. Reads load both link collections without change tracking.
 * Updates and deletes run as set-based statements against the matching rows without loading
 * entities, while the attach methods first query the links that already exist and insert only the
 * missing ones. Every write reports success as whether at least one row was affected.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using DbContext = Mddso.Common.Data.Contexts.DbContext;
using Mddso.Common.Data.Entities;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories;

/// <summary>
///     Provides data access operations for project entities using a factory for database context management.
/// </summary>
public sealed class ProjectRepository : IProjectRepository
{
    /// <summary>
    /// Supplies a new context for each call, so no context instance is shared between methods.
    /// </summary>
    private readonly IDbContextFactory<DbContext> contextFactory;
    /// <summary>
    /// Used only by the expression-based Update, which passes it to ExecuteAuditedUpdateAsync.
    /// </summary>
    private readonly ITenantProvider tenantProvider;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ProjectRepository" /> class with the specified context factory.
    /// </summary>
    /// <param name="contextFactory">The factory used to create database context instances.</param>
    /// <param name="tenantProvider">The provider used for audited updates.</param>
    public ProjectRepository(IDbContextFactory<DbContext> contextFactory, ITenantProvider tenantProvider)
    {
        this.contextFactory = contextFactory;
        this.tenantProvider = tenantProvider;
    }

    /// <inheritdoc />
    public async Task<Project?> GetById(string id, CancellationToken cancellationToken = default)
    {
        // AsNoTracking detaches the returned project and its two link collections, so changing
        // them saves nothing; the result is null when no Id matches.
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await db.Set<Project>()
            .Include(p => p.ProjectWorkflows)
            .Include(p => p.ProjectStorages)
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<Project>> GetAll(CancellationToken cancellationToken = default)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Sorted by Name; an empty table yields an empty list rather than null.
        return await db.Set<Project>()
            .Include(p => p.ProjectWorkflows)
            .Include(p => p.ProjectStorages)
            .AsNoTracking()
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> Create(Project project, CancellationToken cancellationToken = default)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        db.Set<Project>().Add(project);
        // The count covers every entity EF inserts from the added graph, so a project carrying two
        // ProjectWorkflows reports 3.
        int affectedRows = await db.SaveChangesAsync(cancellationToken);
        return affectedRows > 0;
    }

    /// <inheritdoc />
    public Task<bool> Update(string projectId, Project project, CancellationToken cancellationToken = default) =>
        Update(projectId, calls => calls.SetProperty(p => p.Name, project.Name), cancellationToken);

    /// <inheritdoc />
    public async Task<bool> Update(string projectId, Expression<Func<SetPropertyCalls<Project>, SetPropertyCalls<Project>>> update, CancellationToken cancellationToken = default)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The filter and the SetPropertyCalls expression go to ExecuteAuditedUpdateAsync with the
        // tenant provider; no entity is loaded or tracked.
        int affectedRows = await db.Set<Project>()
            .Where(p => p.Id == projectId)
            .ExecuteAuditedUpdateAsync(update, tenantProvider, cancellationToken);
        // False when no project has this id.
        return affectedRows > 0;
    }

    /// <inheritdoc />
    public async Task<bool> Delete(string projectId, CancellationToken cancellationToken = default)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Runs at once in the database, bypassing change tracking; only rows removed by this
        // statement are counted.
        int affectedRows = await db.Set<Project>()
            .Where(p => p.Id == projectId)
            .ExecuteDeleteAsync(cancellationToken);

        return affectedRows > 0;
    }

    /// <inheritdoc />
    public async Task<bool> AttachWorkflows(string projectId, IEnumerable<string> workflowIds, CancellationToken cancellationToken = default)
    {
        // workflowIds is enumerated twice, once in the Contains filter and once in Except. Except
        // also drops duplicates within the input: ["a","a","b"] with "b" already linked adds a
        // single link for "a".
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);

        // Get existing workflow IDs to avoid duplicates
        List<string> existingWorkflowIds = await db.Set<ProjectWorkflow>()
            .Where(pw => pw.ProjectId == projectId && workflowIds.Contains(pw.WorkflowId))
            .Select(pw => pw.WorkflowId)
            .ToListAsync(cancellationToken);

        // Only add new workflows that don't already exist
        var newWorkflows = workflowIds
            .Except(existingWorkflowIds)
            .Select(id => new ProjectWorkflow
            {
                ProjectId = projectId,
                WorkflowId = id,
                CreatedAt = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow
            });

        // newWorkflows is lazy, so it is only enumerated here, and each row gets its own UtcNow
        // value.
        await db.Set<ProjectWorkflow>().AddRangeAsync(newWorkflows, cancellationToken);
        int affectedRows = await db.SaveChangesAsync(cancellationToken);
        // False when the input is empty or every id was already linked, because nothing is saved.
        return affectedRows > 0;
    }

    /// <inheritdoc />
    public async Task<bool> DetachWorkflows(string projectId, IEnumerable<string> workflowIds, CancellationToken cancellationToken = default)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Ids with no existing link are ignored; when none match, zero rows are affected.
        int affectedRows = await db.Set<ProjectWorkflow>()
            .Where(pw => pw.ProjectId == projectId && workflowIds.Contains(pw.WorkflowId))
            .ExecuteDeleteAsync(cancellationToken);

        // False means no link for any given id existed under this project.
        return affectedRows > 0;
    }

    /// <inheritdoc />
    public async Task<bool> AttachStorages(string projectId, IEnumerable<string> storageIds, CancellationToken cancellationToken = default)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);

        // Get existing storage IDs to avoid duplicates
        List<string> existingStorageIds = await db.Set<ProjectStorage>()
            .Where(ps => ps.ProjectId == projectId && storageIds.Contains(ps.StorageId))
            .Select(ps => ps.StorageId)
            .ToListAsync(cancellationToken);

        // Only add new storages that don't already exist
        var newStorages = storageIds
            .Except(existingStorageIds)
            .Select(id => new ProjectStorage
            {
                ProjectId = projectId,
                StorageId = id,
                CreatedAt = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow
            });

        // Enumerates the lazy Except result for the first time, setting each timestamp now.
        await db.Set<ProjectStorage>().AddRangeAsync(newStorages, cancellationToken);
        int affectedRows = await db.SaveChangesAsync(cancellationToken);
        // With storageIds ["s1","s2"] and s1 already linked, only s2 is inserted and the result is
        // true.
        return affectedRows > 0;
    }

    /// <inheritdoc />
    public async Task<bool> DetachStorages(string projectId, IEnumerable<string> storageIds, CancellationToken cancellationToken = default)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        int affectedRows = await db.Set<ProjectStorage>()
            .Where(ps => ps.ProjectId == projectId && storageIds.Contains(ps.StorageId))
            .ExecuteDeleteAsync(cancellationToken);

        // True when at least one of the named storage links was removed.
        return affectedRows > 0;
    }
}
