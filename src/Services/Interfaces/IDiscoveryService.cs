namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Marks the discovery endpoint (DiscoveryService); its work runs from the bus subscriptions.
/// </summary>
public interface IDiscoveryService;
