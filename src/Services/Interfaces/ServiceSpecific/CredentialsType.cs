namespace Mddso.Common.Services.Interfaces.ServiceSpecific;

/// <summary>
/// Kind of credentials a CredentialsMessage carries; each service defines its messages, the library names no value.
/// </summary>
public enum CredentialsType
{
}
