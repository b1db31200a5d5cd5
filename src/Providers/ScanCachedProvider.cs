using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Projections;
using Mddso.Common.EventBus;
using Mddso.Common.Events.Scans.GetScan;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace Mddso.Common.Providers;

/// <summary>
/// Reads scans from the cache or, on a miss, through an RPC over the event bus rather than a direct
/// database query.
/// </summary>
public sealed class ScanCachedProvider : IReadCachedProvider<ScanCompositeBase.ScanComposite>
{
    private readonly IEventBusService m_eventBusService;
    private readonly ICacheServiceFactory m_cacheServiceFactory;
    private readonly IEventBusTenantProvider m_eventBusTenantProvider;

    public ScanCachedProvider(IEventBusService eventBusService, ICacheServiceFactory cacheServiceFactory, IEventBusTenantProvider tenantProvider)
    {
        m_eventBusService = eventBusService;
        m_cacheServiceFactory = cacheServiceFactory;
        m_eventBusTenantProvider = tenantProvider;
    }

    /// <summary>
    /// Retrieves a <see cref="ScanCompositeBase.ScanComposite"/> by its unique identifier, checking cache first and falling back to the database query through the async event.
    /// </summary>
    /// <param name="id">The unique identifier of the scan.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>The <see cref="ScanCompositeBase.ScanComposite"/> with the specified ID, or <c>null</c> if not found.</returns>
    public async Task<ScanCompositeBase.ScanComposite> GetById(string id, CancellationToken cancellationToken)
    {
        // A cache hit holds the SQL projection, which is converted here; an RPC response is
        // converted from a DTO instead, so both paths must yield the same composite.
        var cacheService = m_cacheServiceFactory.CreateHashService();
        
        // This provider only reads the "Scan-Content-" entry; it never writes it, so an RPC result
        // is not cached here.
        var scan = await cacheService.Get<ScanCompositeProjectionSql>("Scan-Content-" + id, cancellationToken);
        if (scan is not null)
            return ScanCompositeBase.ConvertScanProjectionToScanComposite(scan);

        // The tenant id comes from the event bus tenant provider so the query runs against the
        // caller's tenant.
        var result = await m_eventBusService.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent
        {
            TenantId = m_eventBusTenantProvider.TenantId,
            Filter = new GetScanEventFilter()
            {
                ScanId = [id]
            },
            QueryToCall = GetScanQueryToCall.GetById
        }, cancellationToken);

        // A non-success result and a missing list are both treated as not found and logged as
        // errors.
        if (result.Result != RpcResponse.ResultType.Success || result.Scans == null)
        {
            Log.Error("Scan with id {ScanId} not found", id);
            return null;
        }

        // Only the first scan is used; an empty list passes null to the converter.
        return ScanCompositeBase.ConvertScanDtoToScanComposite(result.Scans.FirstOrDefault());
    }
}
