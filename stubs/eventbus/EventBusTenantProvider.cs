// Stand-in for the maker's eventbus.common package: the tenant this process sends bus messages for.
namespace jalridex.mdss.eventbus.common;

// The only tenant the library names for the bus is "mdssc" (MdsscTenantProvider); the maker's provider
// presumably reads mdcs ITenantProvider.
public sealed class EventBusTenantProvider : IEventBusTenantProvider
{
    private const string DefaultTenantId = "mdssc";

    public string TenantId => DefaultTenantId;
}
