/*
 * Tests the read-through providers for accounts and scans over a BusHost. A responder stands in
 * for the owning service on the RPC route, and the tests write cache entries themselves. Counting
 * the responder's requests shows that a miss goes over the bus and a hit does not. Cached accounts
 * hold credentials encrypted with a key that the static constructor puts in an environment
 * variable, and the provider must return them decrypted.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Projections;
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Events.Scans.GetScan;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using static Mddso.Common.Tests.EventBus.BusHost;

namespace Mddso.Common.Tests.EventBus;

/// <summary>
/// The read-through providers: the cache entries they read are written by other services (as the tests do
/// here), and a miss is asked over the bus.
/// </summary>
public sealed class CachedProviderTests : IDisposable
{
    private const string KeyVariable = "MDSSC_CREDENTIALS_KEY";
    /// <summary>
    /// 32 bytes, the AES-256 key size; published as Base64 through KeyVariable so the provider can
    /// decrypt what Encrypt writes.
    /// </summary>
    private static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
    private static readonly CacheOptions OneMinute = new() { ExpirationTimeSpan = TimeSpan.FromMinutes(1) };

    private readonly BusHost _host = new();

    /// <summary>
    /// A static constructor runs before the first instance is built, so the key is in place before
    /// any provider is resolved.
    /// </summary>
    static CachedProviderTests() => Environment.SetEnvironmentVariable(KeyVariable, Convert.ToBase64String(Key));

    [Fact]
    public async Task Account_is_asked_over_rpc_on_a_miss_and_read_decrypted_from_the_cache_on_a_hit()
    {
        var id = Guid.NewGuid().ToString();
        // The responder echoes the requested AccountId as Credentials, so an RPC result can be
        // told apart from the cached value.
        var requests = await _host.Answer<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            Direct("account_db_query_queue", "accounts", "account_db_query"), request => new AccountDbQueryRpcResponse
            {
                Content = JsonSerializer.SerializeToElement(new AccountDto
                    { Credentials = request.Content!.Value.GetProperty("AccountId").GetString()! })
            });
        var accounts = _host.Get<IReadCachedProvider<AccountDto>>();

        // The id is fresh, so this first read misses the cache and goes over RPC.
        var fromRpc = await accounts.GetById(id, CancellationToken.None);
        // Written under the key the provider reads, with the credentials stored encrypted.
        await _host.Cache.Set($"account-{id}", new AccountDto { Credentials = Encrypt("user:pass") }, OneMinute);
        var fromCache = await accounts.GetById(id, CancellationToken.None);

        Assert.Equal(id, fromRpc!.Credentials);
        Assert.Equal("user:pass", fromCache!.Credentials);
        // One request only: the second read was served from the cache.
        Assert.Equal(1, requests());
    }

    [Fact]
    public async Task Scan_is_read_from_the_cache_or_else_asked_by_id_over_rpc_where_not_found_gives_null()
    {
        var cachedId = Guid.NewGuid().ToString();
        // Stored as a projection under "Scan-Content-{id}" and read back through the provider as a
        // ScanComposite.
        await _host.Cache.Set($"Scan-Content-{cachedId}", new ScanCompositeProjectionSql { Id = cachedId, Name = "cached" }, OneMinute);
        // Only a GetById for scan-1 succeeds; any other request gets Failure, which the provider
        // turns into null.
        var requests = await _host.Answer<GetScanEvent, GetScanEventRpcResponse>(Direct("get_scan_queue", "scan", "get_scan"),
            request => request.Filter.ScanId.Single() == "scan-1" && request.QueryToCall == GetScanQueryToCall.GetById
                ? new GetScanEventRpcResponse { Scans = [new ScanDto { Id = "scan-1", Name = "nightly", AdditionalProperties = "{}" }] }
                : new GetScanEventRpcResponse { Result = RpcResponse.ResultType.Failure });
        var scans = _host.Get<IReadCachedProvider<ScanCompositeBase.ScanComposite>>();

        Assert.Equal("nightly", (await scans.GetById("scan-1", CancellationToken.None))!.Name);
        Assert.Null(await scans.GetById("scan-2", CancellationToken.None));
        Assert.Equal("cached", (await scans.GetById(cachedId, CancellationToken.None))!.Name);
        // Two requests, for scan-1 and scan-2; the cached id never reached the bus.
        Assert.Equal(2, requests());
    }

    /// <summary>The format the account service stores: Base64 of the IV followed by the AES-CBC ciphertext.</summary>
    private static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        // 16 bytes, the AES block size that CBC needs for its IV; EncryptCbc pads with PKCS7 by
        // default.
        var iv = RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String([.. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv)]);
    }

    public void Dispose() => _host.Dispose();
}
