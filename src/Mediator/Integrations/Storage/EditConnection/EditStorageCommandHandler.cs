/*
 * Validates an edit to an existing storage. It tests a connection with the new settings and
 * credentials, builds a candidate storage message, and checks it against the other same-vendor
 * storages for a duplicate location. The storage being edited is excluded from that check by id,
 * so saving it with an unchanged location is not treated as a duplicate. On success it returns a
 * new message that carries the original storage id and a Connected status. Every failure returns
 * the same generic message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Extensions;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.StrategyResolvers;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace Mddso.Common.Mediator.Integrations.Storage.EditConnection
{
    public sealed class EditStorageCommandRequest : IRequest<EditStorageCommandResponse>
    {
        public required string StorageId { get; init; }
        public required Events.Discovery.StorageInformation StorageInformation { get; init; }
        /// <summary>
        /// May include the storage being edited; entries whose Id equals StorageId are skipped
        /// before the duplicate check.
        /// </summary>
        public required IEnumerable<Events.Discovery.StorageMessage> SameVendorTypeStorages { get; init; }
        public required Services.Interfaces.ServiceSpecific.CredentialsMessage Credentials { get; init; }
    }

    public sealed class EditStorageCommandResponse : RpcResponse
    {
        public Events.Discovery.StorageMessage? StorageMessage { get; init; }
    }
    public class EditStorageCommandHandler(ITestConnectionStrategyResolver testStrategyResolver, IServiceEqualityComparer serviceEqualityComparer, ILogger<EditStorageCommandHandler> logger) : IRequestHandler<EditStorageCommandRequest, EditStorageCommandResponse>
    {
        /// <summary>
        /// Captures the primary constructor parameters in fields, and the handler reads only these
        /// fields.
        /// </summary>
        private ITestConnectionStrategyResolver _testStrategyResolver = testStrategyResolver;
        private IServiceEqualityComparer _serviceEqualityComparer = serviceEqualityComparer;
        private ILogger<EditStorageCommandHandler> _logger  = logger;

        public async Task<EditStorageCommandResponse> Handle(EditStorageCommandRequest request, CancellationToken cancellationToken)
        {
            // Resolution is not guarded here, so any exception from the resolver or from the
            // connection test reaches the caller.
            var storageResponse = await _testStrategyResolver.ResolveTestConnectionStrategy(request.StorageInformation.ProtocolType)
                .TestConnection(new Services.Interfaces.ServiceSpecific.Strategies.TestConnectionCommandRequest
                { Credentials = request.Credentials, Service = request.StorageInformation.ToStorage() }, cancellationToken);

            // The test's own message is not passed on; any failure gives the fixed settings
            // message.
            if (storageResponse.Result != RpcResponse.ResultType.Success)
            {
                return new EditStorageCommandResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseMessage = "Invalid connection configuration. Please verify your connection settings."
                };
            }

            var storage = new Events.Discovery.StorageMessage
            {
                Id = string.Empty,
                Name = request.StorageInformation.Name,
                StorageFunctionality = request.StorageInformation.StorageFunctionality,
                StorageType = request.StorageInformation.ToStorageType(),
                StorageCredentials = request.Credentials,
                StorageStatus = new StorageStatus { StatusType = StorageStatus.Types.StorageStatusType.Connected },
                Source = string.Empty,
                AccountId = request.StorageInformation.AccountId,
                GroupId = request.StorageInformation.GroupId,
            };
            // The comparison uses string.Equals, which is ordinal and case-sensitive; the filter
            // is lazy and runs inside HasSameLocation.
            var filteredSameVendorTypeStorages = request.SameVendorTypeStorages.Where(s => !s.Id.Equals(request.StorageId));
            

            if (!_serviceEqualityComparer.HasSameLocation(storage, filteredSameVendorTypeStorages))
            {
                // The returned message is rebuilt around StorageId. Its Source is the candidate's
                // Source passed through JsonSerializer.Serialize, so it is stored as a JSON string
                // literal.
                return new EditStorageCommandResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    StorageMessage = new Events.Discovery.StorageMessage
                    {
                        Id = request.StorageId,
                        Name = storage.Name,
                        StorageFunctionality = request.StorageInformation.StorageFunctionality,
                        Source = JsonSerializer.Serialize(storage.Source),
                        StorageType = storage.StorageType,
                        StorageStatus = new StorageStatus
                        {
                            StatusType = StorageStatus.Types.StorageStatusType.Connected
                        },
                        AccountId = request.StorageInformation.AccountId,
                        GroupId = request.StorageInformation.GroupId,
                        StorageCredentials = storage.StorageCredentials
                    }
                };
            }
            
            // The log names the duplicate, but the user sees the same message as for a failed
            // connection test.
            _logger.LogError("{ErrorMessage}", "Cannot update storage. Another storage with the same configuration already exists.");
            return new EditStorageCommandResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage =
                    "Invalid connection configuration. Please verify your connection settings."
            };
        }
    }
}
