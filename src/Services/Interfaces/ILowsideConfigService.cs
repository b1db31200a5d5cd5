namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// The sending side's configuration service; AddCrossDomainServices registers it, and nothing in
/// the library calls a member of it.
/// </summary>
public interface ILowsideConfigService;
