using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Interfaces;

public interface IHighsideConfigService
{
    /// <summary>
    /// With validOnly, a configuration that is not marked valid counts as missing.
    /// </summary>
    Task<HighsideConfiguration?> GetHighsideConfigByLowsideStorageName(string lowsideStorageName, bool validOnly, CancellationToken cancellationToken = default);
    Task<GlobalHighsideConfiguration?> GetGlobalHighsideConfig(CancellationToken cancellationToken = default);
}
