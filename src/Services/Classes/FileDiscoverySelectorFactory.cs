using Mddso.Common.Extensions;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Factory for creating discovery selector implementations.
/// </summary>
/// <param name="serviceProvider">Service provider used to resolve selector instances.</param>
public class FileDiscoverySelectorFactory(IServiceProvider serviceProvider) : IFileDiscoverySelectorFactory
{
    /// <summary>
    /// Retrieves the discovery selector registered for the given protocol type's
    /// <see cref="ProtocolTypeExtensions.ProtocolCategory"/>.
    /// </summary>
    /// <param name="protocolType">The protocol type for which a selector is required.</param>
    /// <returns>The matching <see cref="IFileDiscoverySelector"/> implementation.</returns>
    /// <exception cref="FileDiscoverySelectorException">
    /// Thrown when no selector is registered for the protocol's category.
    /// </exception>
    public IFileDiscoverySelector GetSelector(ProtocolType protocolType)
    {
        // Both enumeration categories share the reuse-cache selector, and both Git categories
        // share the hash-file selector. Any other category throws rather than falling back to a
        // default.
        return protocolType.GetCategory() switch
        {
            ProtocolTypeExtensions.ProtocolCategory.Enumeration
                or ProtocolTypeExtensions.ProtocolCategory.EnumerationArchive => Resolve<ReuseCacheDiscoverySelector>(),
            ProtocolTypeExtensions.ProtocolCategory.GitBundle
                or ProtocolTypeExtensions.ProtocolCategory.GitLfs => Resolve<HashFileDiscoverySelector>(),
            _ => throw new FileDiscoverySelectorException(
                $"No discovery selector registered for protocol category {protocolType.GetCategory()} (protocol {protocolType})."
            )
        };
    }

    private IFileDiscoverySelector Resolve<T>()
        where T : IFileDiscoverySelector
    {
        // A service that is missing or does not implement the selector interface is reported as
        // not registered, instead of returning null to the caller.
        return serviceProvider.GetService(typeof(T)) is IFileDiscoverySelector selector
            ? selector
            : throw new FileDiscoverySelectorException($"{typeof(T).Name} service is not registered.");
    }
}
