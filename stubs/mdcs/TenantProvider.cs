// Stand-in for the maker's mdcs.common package: the tenant of the current call, set by the caller for its async flow.
namespace jalridex.mdcs.common;

public interface ITenantProvider
{
    string? TenantId { get; }
}

public sealed class TenantProvider : ITenantProvider
{
    private static readonly AsyncLocal<string?> CurrentTenant = new();

    public string? TenantId => CurrentTenant.Value;

    /// <summary>Sets the tenant for the rest of the calling async flow.</summary>
    public static void SetCurrentTenant(string? tenantId) => CurrentTenant.Value = tenantId;
}
