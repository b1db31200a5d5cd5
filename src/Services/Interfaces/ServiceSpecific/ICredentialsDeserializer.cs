using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific;

/// <summary>
/// Reads a protocol's credentials JSON into its CredentialsMessage; false when it cannot.
/// </summary>
public interface ICredentialsDeserializer
{
    bool TryDeserializeCredentials(string credentials, ProtocolType protocolType, out CredentialsMessage? credentialsMessage);
}
