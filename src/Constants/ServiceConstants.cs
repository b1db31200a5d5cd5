/*
 * Fixed names for a default storage and a default account.
 */
namespace Mddso.Common.Constants;

public static class ServiceConstants
{
    public const string DefaultStorageName = "DefaultStorage";
    public const string DefaultAccountName = "DefaultAccount";
}
