/*
 * Error record for remediation replies; the parameterless form means no error.
 */
namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public sealed class RemediationError
{
    public RemediationError() { }

    public RemediationError(Exception? exception)
    {
        // A null exception leaves Summary and Details null, the same as the parameterless
        // constructor.
        if (exception is null)
        {
            return;
        }

        Summary = exception.Message;
        Details = exception.ToString();
    }
    public string? Summary { get; set; }
    public string? Details { get; set; }
}
