/*
 * Authentication scheme names as strings, plus an enum listing the same three schemes in the same
 * order.
 */
namespace Mddso.Common.Constants;

public static class AuthenticationType
{
    public const string Jwt = "JWT";
    public const string Bearer = "Bearer";
    public const string Basic = "Basic";
}

public enum AuthenticationEnumType
{
    Jwt,
    Bearer,
    Basic
}
