/*
 * Pre-process result pairing an error record with an outcome, plus optional tag metadata that the
 * constructor does not set.
 */
namespace Mddso.Common.Events.MdssRemediations;

[Serializable]
public sealed class PreProcessRemediationActionResult(RemediationError remediationError, PreProcessRemediationResult result)
{
    public RemediationError RemediationError { get; set; } = remediationError;
    public PreProcessRemediationResult Result { get; set; } = result;
    public string? TagMetadata { get; set; }
}
