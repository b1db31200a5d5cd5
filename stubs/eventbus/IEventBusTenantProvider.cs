// Stand-in for the maker's eventbus.common package: the tenant that bus messages are sent for.
namespace jalridex.mdss.eventbus.common;

public interface IEventBusTenantProvider
{
    string TenantId { get; }
}
