/*
 * Workflow entity that ties a scan configuration to blocking rules, file discovery filtering and
 * remediations. It also provides a factory for the built-in default workflow.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Constants;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities;
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class Workflow : IAuditable
{
    public required string Id { get; set; }
    public required string Name { get; set; }
    public required string Description { get; set; }
    public required string UserId { get; set; }
    public required string ScanConfigurationId { get; set; }
    public required BlockedFileDefinition BlockedFileDefinition { get; set; }
    public FileDiscoveryFilterConfiguration? FileDiscoveryFilterConfiguration { get; set; }
    public required FileRemediations FileRemediations { get; set; }
    public required IEnumerable<Remediation> Remediations { get; set; }
    /// <summary>
    /// Deleted is init-only, so it can only be set when the object is built.
    /// </summary>
    public bool Deleted { get; init; }
    public bool CrossDomainTransfer { get; set; } = false;
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }

    /// <summary>
    /// Each call returns a new object with the same fixed Id from WorkflowConstants. It uses strict
    /// blocking, default file remediations and no remediations, with cross-domain transfer off.
    /// File discovery filtering is disabled with DaysBeforeRescan 0, and only ScanConfigurationId
    /// comes from the caller.
    /// </summary>
    public static Workflow CreateDefaultWorkflow(string scanConfigurationId = "")
    {
        return new Workflow
        {
            Id = WorkflowConstants.DefaultWorkflowId,
            Name = "Default Workflow",
            Description = "This is a default workflow created for the scan.",
            UserId = "System",
            ScanConfigurationId = scanConfigurationId,
            Deleted = false,
            Remediations = [],
            BlockedFileDefinition = BlockedFileDefinition.Strict,
            FileRemediations = FileRemediations.Default,
            CrossDomainTransfer = false,
            FileDiscoveryFilterConfiguration = new FileDiscoveryFilterConfiguration
            {
                IsEnabled = false,
                DaysBeforeRescan = 0,
            }
        };
    }
}
