/*
 * Carries optional string details of a scan, such as repository, package, workflow, folder and
 * transmission values, all of them nullable. ScanCompositeProjectionSql holds it as a nested
 * object, and AdditionalPropertiesConverter is the JSON converter attached to it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Mddso.Common.Data.Projections;

namespace Mddso.Common.Data.Projections;

/// <summary>
/// With this attribute, System.Text.Json uses AdditionalPropertiesConverter for this type wherever
/// no converter is configured for it elsewhere, so both reading and writing follow that converter's
/// rules.
/// </summary>
[JsonConverter(typeof(AdditionalPropertiesConverter))]
public class AdditionalProperties
{
    public string? RepositoryId { get; set; }
    public string? RepositoryName { get; set; }
    public string? RepositoryReference { get; set; }
    public string? RepositoryRevision { get; set; }
    public string? RepositoryType { get; set; }
    public string? PackageType { get; set; }
    public string? ScanTargetPath { get; set; }
    public string? Connection { get; set; }
    public string? Organization { get; set; }
    public string? ServiceName { get; set; }
    public string? ProtocolType { get; set; }
    public string? WorkflowId { get; set; }
    public string? WorkflowName { get; set; }
    public string? Metadata { get; set; }
    public string? FolderPath { get; set; }
    public string? TransmissionId { get; set; }
}
