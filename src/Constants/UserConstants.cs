/*
 * Holds the single name string used for the system user.
 */
namespace Mddso.Common.Constants;

public static class UserConstants
{
    public const string SystemUser = "System";
}
