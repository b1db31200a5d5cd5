/*
 * Declares the create-storage request, which carries the storage settings, the credentials to test
 * and the existing same-vendor storages used for duplicate detection. It also declares a response
 * with the built storage message.
 */
using MediatR;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Mediator.Integrations.Storage.CreateStorage;

public sealed class CreateStorageCommandRequest : IRequest<CreateStorageCommandResponse>
{
    public required StorageInformation StorageInformation { get; init; }
    public required IEnumerable<StorageMessage> SameVendorTypeStorages { get; init; }
    public required CredentialsMessage Credentials { get; init; }
}

public sealed class CreateStorageCommandResponse : RpcResponse
{
    public StorageMessage? StorageMessage { get; init; }
}
