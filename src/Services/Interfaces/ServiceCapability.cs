namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// What a service offers besides its protocols; the names become queue names
/// (discover_service_address_{name}). The library names no value.
/// </summary>
public enum ServiceCapability
{
}
