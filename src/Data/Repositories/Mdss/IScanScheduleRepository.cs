/*
 * Updates a workflow's schedule names from its id and workflow name, returning a bool.
 */
namespace Mddso.Common.Data.Repositories.Mdss;

public interface IScanScheduleRepository
{
    Task<bool> UpdateWorkflowScheduleNames(string workflowId, string workflowName, CancellationToken cancellationToken = default);
}
