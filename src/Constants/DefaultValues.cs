/*
 * Shared defaults: an empty JSON object for storage functionality, a fixed group id and an account
 * fetch retry limit of 3.
 */
namespace Mddso.Common.Constants;

public static class DefaultValues
{
    public const string DefaultStorageFunctionality = "{}";

    public const string DefaultGroupId = "01975e40-1d6a-724e-8ae0-fc7152b443d4";

    public const int AccountFetchRetryLimit = 3;
}
