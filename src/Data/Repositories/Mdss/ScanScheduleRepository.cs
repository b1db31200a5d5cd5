/*
 * Renames every scheduled scan tied to a workflow after that workflow is renamed, using one SQL
 * statement against PostgreSQL JSONB columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories.Mdss;

public sealed class ScanScheduleRepository(
    IDbContextFactory<DbContext> contextFactory,
    ILogger<ScanScheduleRepository> logger) : IScanScheduleRepository
{
    /// <summary>
    /// Returns true whenever the statement runs, even if no rows match the workflow id. Any
    /// exception, cancellation included, is logged and turned into false.
    /// </summary>
    public async Task<bool> UpdateWorkflowScheduleNames(
        string workflowId,
        string workflowName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

            // Update the Name column: "<workflowName> →<repository_name>"
            // and store the WorkflowName in AdditionalProperties JSONB
            await context.Database.ExecuteSqlAsync($@"
                UPDATE ""scheduled_scans""
                SET ""Name"" = CONCAT({workflowName}, ' →', ""AdditionalProperties""->>'RepositoryName'),
                    ""AdditionalProperties"" = jsonb_set(""AdditionalProperties"", ARRAY['WorkflowName'], to_jsonb({workflowName}::text)),
                    ""LastUpdated"" = now()
                WHERE ""AdditionalProperties""->>'WorkflowId' = {workflowId}
            ", cancellationToken);

            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(
                ex,
                "Failed to update scan schedule names for workflow {WorkflowId}.",
                workflowId);
            return false;
        }
    }
}
