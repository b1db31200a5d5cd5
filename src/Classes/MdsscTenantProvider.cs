/*
 * Supplies the fixed tenant id "mdssc" to event bus code that asks for a tenant.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Classes;

public sealed class MdsscTenantProvider : IEventBusTenantProvider
{
    private const string DefaultTenantId = "mdssc";

    public string TenantId { get; } = DefaultTenantId;
}
