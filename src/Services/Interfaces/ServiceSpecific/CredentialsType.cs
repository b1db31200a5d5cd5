namespace Mddso.Common.Services.Interfaces.ServiceSpecific;

/// <summary>
/// Kind of credentials a CredentialsMessage carries; each service defines its messages, src names no value.
/// </summary>
public enum CredentialsType
{
}
