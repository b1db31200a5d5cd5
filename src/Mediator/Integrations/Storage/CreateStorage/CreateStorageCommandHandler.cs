/*
 * Validates a new storage configuration before it is created. It tests a live connection with the
 * supplied credentials, builds the storage message, and rejects it when another storage of the
 * same vendor type already points at the same location. Each check short-circuits with a Failure
 * response and a user-facing message. The built storage is returned with Success only when all
 * checks pass. Nothing is persisted in this handler; the caller receives the message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Extensions;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.StrategyResolvers;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Mediator.Integrations.Storage.CreateStorage
{
    public class CreateStorageCommandHandler(IServiceEqualityComparer serviceEqualityComparer, 
        ITestConnectionStrategyResolver testConnectionStrategyResolver,
        ILogger<CreateStorageCommandHandler> logger) 
        : IRequestHandler<CreateStorageCommandRequest, CreateStorageCommandResponse>
    {
        public async Task<CreateStorageCommandResponse> Handle(CreateStorageCommandRequest request, CancellationToken cancellationToken)
        {
            Services.Interfaces.ServiceSpecific.Strategies.ITestConnectionStrategy? testConnectionStrategy = null;
            // The resolver throws for a protocol with no strategy registered; that case is the null below.
            try { testConnectionStrategy = testConnectionStrategyResolver.ResolveTestConnectionStrategy(request.StorageInformation.ProtocolType); }
            catch (InvalidOperationException) { }
            // A missing strategy is reported to the user with the invalid-credentials message,
            // while the log records the actual cause.
            if (testConnectionStrategy == null)
            {
                logger.LogError("No test connection strategy found for protocol type {ProtocolType}", request.StorageInformation.ProtocolType);
                return new CreateStorageCommandResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseMessage = "Cannot create storage. The provided credentials are invalid or expired."
                };
            }
            
            var storageResponse = await testConnectionStrategy 
                .TestConnection(new Services.Interfaces.ServiceSpecific.Strategies.TestConnectionCommandRequest
                { Credentials = request.Credentials, Service = request.StorageInformation.ToStorage() }, cancellationToken);

            // Any non-Success result stops creation; the test's own message is preferred, with a
            // fixed fallback when it is null.
            if (storageResponse.Result != RpcResponse.ResultType.Success)
            {
                logger.LogError("Test connection failed: {ErrorMessage}", storageResponse?.ResponseMessage);
                return new CreateStorageCommandResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseMessage = storageResponse?.ResponseMessage ?? "Cannot create storage. Storage information cannot be empty."
                };
            }
            
            // The Id is left empty and the category is always Nas. The storage type reuses the
            // storage's name, and protocol and vendor enums are stored as ints. Status is
            // Connected because the connection test has just passed, and Source is a JSON string
            // literal.
            var storage = new Events.Discovery.StorageMessage
            {
                Id = string.Empty,
                Name = request.StorageInformation.Name,
                StorageFunctionality = request.StorageInformation.StorageFunctionality,
                StorageType = new StorageType
                {
                    CategoryType = StorageType.CategoryTypes.Nas,
                    Name = request.StorageInformation.Name,
                    ProtocolType = (int)request.StorageInformation.ProtocolType,
                    VendorType = (int)request.StorageInformation.VendorType
                },
                StorageStatus = new StorageStatus { StatusType = StorageStatus.Types.StorageStatusType.Connected },
                StorageCredentials = request.Credentials,
                Source = "\"\"",
                AccountId = request.StorageInformation.AccountId,
                GroupId = request.StorageInformation.GroupId,
            };

            // HasSameLocation compares the new message against the passed-in same-vendor storages;
            // no match means creation is allowed.
            if (!serviceEqualityComparer.HasSameLocation(storage, (request.SameVendorTypeStorages)))
            {
                return new CreateStorageCommandResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    StorageMessage = storage,
                };
            }
            
            // A duplicate location is logged and returned with the same fixed message.
            logger.LogError("{ErrorMessage}", "Cannot add storage. A storage configuration with these settings already exists.");
            return new CreateStorageCommandResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = "Cannot add storage. A storage configuration with these settings already exists."
            };
        }
    }
}
