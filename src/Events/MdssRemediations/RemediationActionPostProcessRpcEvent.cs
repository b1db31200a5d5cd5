/*
 * Carries the inputs for a post-process action. The object, storage and scan metadata strings and
 * the action type are required. The remediation metadata, protocol type and account metadata are
 * optional.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.MdssRemediations;

/// <summary>
///  Specifies the necessary information needed for a Post Process Action.
/// </summary>
[Serializable]
public sealed class RemediationActionPostProcessRpcEvent : EventBusInternalMessage
{
    public required string ObjectMetadata {  get; init; }
    public required string StorageMetadata {  get; init; }
    public required string ScanMetadata {  get; init; }
    public required RemediationActionType       Action {  get; init; }
    public string? RemediationMetadata {  get; init; }
    public StorageProtocolType? StorageProtocolType {  get; init; }
    /// <summary>
    /// Unlike the other members, AccountMetadata has a setter and can change after construction.
    /// </summary>
    public string? AccountMetadata { get; set; }
}
