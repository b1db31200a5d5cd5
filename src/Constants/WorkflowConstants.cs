namespace Mddso.Common.Constants;

public static class WorkflowConstants
{
    /// <summary>
    /// Fixed Id of the workflow used when a scan names none.
    /// </summary>
    public const string DefaultWorkflowId = "default-workflow";
}
