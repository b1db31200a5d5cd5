/*
 * Shared cache key fragments; Account starts the "account-<id>" keys that the account provider
 * reads.
 */
namespace Mddso.Common.Caching;

public static class CacheConstants
{
    public const string Account = "account";
    public const string ScanContentKey = "scan_content";
    public const string ObjectContentKey = "object_content";
}
