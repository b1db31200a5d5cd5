using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.CrossDomain;

/// <summary>
/// Request for a cross-domain transfer; every identifier except Organization is required at
/// construction and fixed after it, since all properties are init-only.
/// </summary>
[Serializable]
public class StartCrossDomainTransferEvent : EventBusInternalMessage
{
    /// <value>Transmission id in databus status api</value>
    public required string TransmissionId { get; init; }
    
    /// <value>Workflow id in databus status api</value>
    public required string WorkflowId { get; init; }
    
    /// <value>Storage id in MDDSO database</value>
    public required string StorageId { get; init; }
    
    /// <value>Storage id (AO ID for connect to MDDSO) in MDCPubSub database</value>
    public required string RepositoryId { get; init; }
    
    /// <value>Storage name in MDCPubSub database</value>
    public required string RepositoryName { get; init; }
    
    /// <value>Event id of storage, default is UUID.Nil</value>
    public required string Reference { get; init; }
    
    /// <value>Organization of storage</value>
    public string? Organization { get; init; }
}
