using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// The protocols a connector serves; the bus services subscribe once per protocol. The connector supplies it.
/// </summary>
public interface IServiceCapabilityResolver
{
    IEnumerable<ProtocolType> GetSupportedProtocolTypes();
}
