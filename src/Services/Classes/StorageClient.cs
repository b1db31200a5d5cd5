/*
 * Fetches storage records and their account credentials by sending RPC query messages over the
 * event bus, each tagged with the current tenant ID. Storage lookups deserialize the JSON carried
 * in the response. The credential lookup chains a storage lookup with a cached account read.
 * Failures are logged and returned as null rather than thrown.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Events;
using Mddso.Common.Models;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Mddso.Common.Services.Classes;

public sealed class StorageClient : IStorageClient
{
    private readonly ICommonEventBusService _eventBusService;
    private readonly IReadCachedProvider<AccountDto> _accountCachedProvider;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<StorageClient> _logger;

    public StorageClient(ICommonEventBusService eventBusService, IReadCachedProvider<AccountDto> accountCachedProvider,
        IEventBusTenantProvider tenantProvider, ILogger<StorageClient> logger)
    {
        _eventBusService = eventBusService;
        _accountCachedProvider = accountCachedProvider;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    #region PUBLIC METHODS

    public async Task<NewStorage?> GetStorageInfo(string storageId, CancellationToken cancellationToken = default)
    {
        // Checks cancellation before building the message, so an already cancelled call sends no
        // RPC.
        cancellationToken.ThrowIfCancellationRequested();
        var message = new StorageDbQueryMessage
        {
            TenantId = _tenantProvider.TenantId,
            DbQueryType = DbQueryType.GetById,
            Content = JsonSerializer.SerializeToNode(new GetStorageByIdRequest(storageId))?.AsObject()
        };
        var response = await _eventBusService.PublishRpc<StorageDbQueryMessage, StorageDbQueryRpcResponse>(message, cancellationToken);
        // Only an Ok result is read, and its Content is then taken to be present; any other result
        // gives null.
        if (response.Result == RpcResponse.ResultType.Ok)
            return JsonSerializer.Deserialize<NewStorage>(response.Content!);

        _logger.LogError("Failed to retrieve storage with ID {StorageId}", storageId);
        return null;
    }

    public async Task<IEnumerable<NewStorage>?> GetStoragesInfo(CancellationToken cancellationToken = default)
    {
        var message = new StorageDbQueryMessage
        {
            TenantId = _tenantProvider.TenantId,
            DbQueryType = DbQueryType.EnumerateAll
        };
        var response = await _eventBusService.PublishRpc<StorageDbQueryMessage, StorageDbQueryRpcResponse>(message, cancellationToken);
        if (response.Result != RpcResponse.ResultType.Ok)
        {
            _logger.LogError("Failed to retrieve all storages");
            return null;
        }
        // Null means the RPC failed, while an empty sequence means it succeeded with no list.
        // Select is lazy, so each storage is deserialized only when the caller enumerates it.
        return response.ListContent == null ? [] : response.ListContent.Select(j => JsonSerializer.Deserialize<NewStorage>(j)!);
    }

    public async Task<string?> GetStorageCredentials(string storageId, CancellationToken cancellationToken = default)
    {
        var storage = await GetStorageInfo(storageId, cancellationToken);
        // GetStorageInfo has already logged the failure, so this returns without logging again.
        if (storage == null)
            return null;
        var account = await _accountCachedProvider.GetById(storage.AccountId, cancellationToken);
        // A missing account and empty credentials both give null, so callers cannot tell the two
        // apart.
        if (account == null || string.IsNullOrEmpty(account.Credentials))
        {
            _logger.LogError("Unable to retrieve credentials for storage {StorageId}", storageId);
            return null;
        }

        return account.Credentials;
    }

    #endregion
}
