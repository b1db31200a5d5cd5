/*
 * Reads an account by id, first from a hash cache entry keyed "account-" plus the id, and on a
 * miss by sending a GetById query to the database service as an event bus RPC. A cached hit has
 * its credentials passed through CredentialHelper with the decrypt action and the current tenant
 * id before it is returned. A miss builds the query for the same tenant and deserializes the
 * reply's content into the result.
 */
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Events;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Caching;

public sealed class AccountDtoCachedProvider : IReadCachedProvider<AccountDto>
{
    private readonly ICacheServiceFactory cacheServiceFactory;
    private readonly ICommonEventBusService commonEventBusService;
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly IEventBusTenantProvider tenantProvider;

    public AccountDtoCachedProvider(
        ICacheServiceFactory cacheServiceFactory,
        ICommonEventBusService commonEventBusService,
        IServiceScopeFactory serviceScopeFactory,
        IEventBusTenantProvider tenantProvider)
    {
        this.cacheServiceFactory = cacheServiceFactory;
        this.commonEventBusService = commonEventBusService;
        this.serviceScopeFactory = serviceScopeFactory;
        this.tenantProvider = tenantProvider;
    }

    public async Task<AccountDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var hashService = cacheServiceFactory.CreateHashService();
        // For id "42" the key is "account-42"; an empty id still produces "account-".
        var account = await hashService.Get<AccountDto>(CacheConstants.Account + "-" + id, cancellationToken);

        if (account is not null)
        {
            // The scope factory is passed on so the helper can resolve services for this call.
            account.Credentials = CredentialHelper.ProcessCredentials(account.Credentials, serviceScopeFactory,
                CredentialAction.Decrypt, tenantProvider.TenantId);
            return account;
        }

        var request = new AccountDbQueryEvent
        {
            TenantId = tenantProvider.TenantId,
            DbQueryType = DbQueryType.GetById,
            Content = JsonParser<GetAccountByIdRequest>.SerializeToElement(new GetAccountByIdRequest { AccountId = id })
        };

        var response = await commonEventBusService
            .PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(request, cancellationToken);

        // A non-success result is reported as null rather than thrown, so callers see a failed
        // query the same way as a missing account.
        if (response.Result != RpcResponse.ResultType.Success) return null;

        // A successful reply with no content also gives null.
        return response.Content is null ? null : JsonParser<AccountDto>.Deserialize(response.Content.Value);
    }
}
