namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// What a service offers besides its protocols; the names become queue names
/// (discover_service_address_{name}). src names no value yet.
/// </summary>
public enum ServiceCapability
{
}
