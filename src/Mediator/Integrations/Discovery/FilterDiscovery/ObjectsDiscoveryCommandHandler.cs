/*
 * Handles a command that forwards a batch of discovered objects to the event bus, optionally
 * thinning the batch first through a workflow's discovery filter. The handler loads the scan and
 * then the scan's workflow. The default workflow id is built in memory rather than read from the
 * repository. If that workflow has file discovery filtering enabled, a protocol-specific selector
 * decides which objects to keep. Each remaining object is published as its own event, and all
 * publications run concurrently.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Interfaces;
using jalridex.mdcs.common;

namespace Mddso.Common.Mediator.Integrations.Discovery.FilterDiscovery;

public class ObjectsDiscoveryCommandRequest : IRequest<ObjectsDiscoveryCommandResponse>
{
    public required string ScanId { get; init; }
    public List<Events.Discovery.ObjectDiscoveryFinishedEvent>? DiscoveredObjects { get; init; }
    public Models.ProtocolType ProtocolType { get; init; }
}

public class ObjectsDiscoveryCommandResponse : HandlerResponse;

public class ObjectsDiscoveryCommandHandler(
    IScanRepository scanRepository, 
    IStorageEventBusService eventBusService, 
    IFileDiscoverySelectorFactory fileDiscoverySelectorFactory, 
    IWorkflowRepository workflowRepository) : IRequestHandler<ObjectsDiscoveryCommandRequest, ObjectsDiscoveryCommandResponse>
{
    public async Task<ObjectsDiscoveryCommandResponse> Handle(ObjectsDiscoveryCommandRequest request, CancellationToken cancellationToken)
    {
        // Return early if DiscoveredObjects is null or empty
        if (request.DiscoveredObjects == null || request.DiscoveredObjects.Count == 0)
        {
            // A null or empty batch counts as success without any scan or workflow lookup.
            return new ObjectsDiscoveryCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
            };  
        }

        var scan = await scanRepository.GetById(request.ScanId, cancellationToken);
        if (scan == null)
        {
            return new ObjectsDiscoveryCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = $"Cannot discover the files for scan {request.ScanId} : scan not found!"
            };
        }

        var workflowId = scan.WorkflowId;

        if (workflowId == null)
        {
            return new ObjectsDiscoveryCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = $"Cannot discover the files for scan {request.ScanId} : workflow id not found in additional properties!"
            };
        }
        
        // The default workflow id is never looked up in the repository; CreateDefaultWorkflow is
        // called with an empty string argument instead.
        var workflow = workflowId == WorkflowConstants.DefaultWorkflowId
            ? Workflow.CreateDefaultWorkflow(string.Empty)
            : await workflowRepository.GetById(workflowId, cancellationToken);
        if (workflow == null)
        {
            return new ObjectsDiscoveryCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = $"Cannot discover the files for scan {request.ScanId} : workflow not found!"
            };
        }

        var discoveredObjects = request.DiscoveredObjects;
        if (workflow?.FileDiscoveryFilterConfiguration?.IsEnabled ?? false)
        {

            var selector = fileDiscoverySelectorFactory.GetSelector(request.ProtocolType);
            // DaysBeforeRescan is passed to the selector together with the scan id, and the list
            // the selector returns replaces the batch entirely.
            var daysBeforeRescan = workflow.FileDiscoveryFilterConfiguration.DaysBeforeRescan;
            discoveredObjects = await selector.SelectFilesForDiscovery(discoveredObjects, request.ScanId!, daysBeforeRescan, cancellationToken);
        }
        
        // If any publish task faults, the awaited WhenAll throws and the handler exits without a
        // response, even though other events may already have been published.
        await Task.WhenAll(discoveredObjects.Select(objectDiscoveryFinishedEvent => eventBusService.PublishObjectDiscoveryFinishedEvent(objectDiscoveryFinishedEvent, cancellationToken)));

        return new ObjectsDiscoveryCommandResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }
}
