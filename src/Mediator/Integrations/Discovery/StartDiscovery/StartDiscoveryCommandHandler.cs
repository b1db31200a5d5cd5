/*
 * Handles the start of a storage discovery for a scan and then hands whatever was found to the
 * object discovery command. Inside one try block it builds a discovery strategy from the scan
 * type, loads the scan, builds protocol-specific discovery data, fetches the storage message and
 * runs the strategy. Any exception there is logged and replaced by a StorageDiscoveryFailed result
 * carrying the serialized directory details. The object discovery command is sent in every case
 * that gets past the try block, including after a failure. Its outcome decides whether the
 * original result or a bare failure is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Events.Interfaces;
using Mddso.Common.Exceptions;
using Mddso.Common.Extensions;
using Mddso.Common.Helpers;
using Mddso.Common.Mediator.Integrations.Discovery.FilterDiscovery;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Data.Repositories;
using jalridex.mdcs.common;

namespace Mddso.Common.Mediator.Integrations.Discovery.StartDiscovery;

public sealed class StartDiscoveryCommandRequest : IRequest<StartDiscoveryCommandResponse>
{
    public required RequestDiscoveryStartEvent RequestDiscoveryStartEvent { get; init; }
    public required Events.ScanMessage ScanMessage { get; init; }
}

public sealed class StartDiscoveryCommandResponse : HandlerResponse
{
    /// <summary>
    /// Both return paths of the handler set this, whether discovery succeeded or failed.
    /// </summary>
    public required DiscoveryRequestFinishedInformation DiscoveryRequestFinishedInformation { get; init; }
}

public sealed class StartDiscoveryCommandHandler(
    IDiscoveryFactory discoveryFactory,
    IDiscoveryHelper discoveryHelper,
    IScanRepository scanRepository,
    IMediator mediator,
    IStorageSpecificDiscoveryDataFactory storageSpecificDiscoveryDataFactory,
    ILogger<StartDiscoveryCommandHandler> logger) : IRequestHandler<StartDiscoveryCommandRequest, StartDiscoveryCommandResponse>
{
    public async Task<StartDiscoveryCommandResponse> Handle(StartDiscoveryCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var requestDiscoveryStartEvent = request.RequestDiscoveryStartEvent;
        var scanMessage = request.ScanMessage;

        DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation;
        
        try
        {
            var discovery = discoveryFactory.CreateDiscoveryStrategy(
                scanMessage.ScanType,
                requestDiscoveryStartEvent.DiscoveryInformation
            );

            // A missing scan is turned into a DiscoveryException, which the catch below converts
            // to a failed result instead of letting it escape.
            var scanComposite = await scanRepository.GetById(scanMessage.Id, cancellationToken) ?? throw new DiscoveryException($"Could not retrieve scan properties from scan extension table for scan with ID: {scanMessage.Id}");

            var storageSpecificDiscoveryData = storageSpecificDiscoveryDataFactory.CreateStorageSpecificDiscoveryData(
                requestDiscoveryStartEvent.DiscoveryInformation.StorageProtocolType,
                scanComposite,
                request.RequestDiscoveryStartEvent.DiscoveryInformation
            );

            // A null storage message also throws, so it likewise ends in the
            // StorageDiscoveryFailed result.
            var storageMessage = await discoveryHelper.GetStorageMessage(
                requestDiscoveryStartEvent.StorageMetadata,
                requestDiscoveryStartEvent.DiscoveryInformation.StorageProtocolType, cancellationToken
            ) ?? throw new InvalidOperationException($"Failed to retrieve storage message for the given protocol type : [{requestDiscoveryStartEvent.DiscoveryInformation.StorageProtocolType}].");

            var discoveryData = new DiscoveryData
            {
                StorageMessage = storageMessage,
                ScanMessage = scanMessage,
                DiscoveryInformation = requestDiscoveryStartEvent.DiscoveryInformation,
                StorageSpecificDiscoveryData = storageSpecificDiscoveryData
            };
            discoveryRequestFinishedInformation = await discovery.StartDiscovery(discoveryData, scanComposite, cancellationToken);

        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Storage discovery failed.");
            // The failure result is built only from the request's serialized directory details,
            // not from anything computed inside the try block. This means it is available even
            // when the failure happened before the scan was loaded.
            discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.StorageDiscoveryFailed
                ,request.RequestDiscoveryStartEvent.DiscoveryInformation.GetSerializedDirectoryDetails());
        }

        // Publish discovered objects
        var objectsDiscoveryCommand = new ObjectsDiscoveryCommandRequest
        {
            DiscoveredObjects = discoveryRequestFinishedInformation.DiscoveredObjects,
            ScanId = request.ScanMessage.Id,
            ProtocolType = request.RequestDiscoveryStartEvent.DiscoveryInformation.StorageProtocolType
        };

        // This send runs even after a caught discovery failure, and any exception it raises is not
        // caught here and reaches the caller.
        var response = await mediator.Send(objectsDiscoveryCommand, cancellationToken);

        if (response.Result != HandlerResponse.ResultType.Success)
        {
            logger.LogError("Objects discovery failed: {ResponseMessage}", response.ResponseMessage);
            // A failed object discovery replaces the whole result with a bare
            // StorageDiscoveryFailed, dropping the directory details and discovered objects; the
            // response's Result field is not set here.
            return new StartDiscoveryCommandResponse
            {
                DiscoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.StorageDiscoveryFailed)
            };
        }

        return new StartDiscoveryCommandResponse
        {
            DiscoveryRequestFinishedInformation = discoveryRequestFinishedInformation
        };
    }

}
