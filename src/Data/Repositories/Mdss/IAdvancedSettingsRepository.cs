/*
 * Gets, sets and disables two global configurations, one lowside and one highside, with three
 * calls for each. The getters may return null. The set and disable calls return a bool, and their
 * cancellation token is optional.
 */
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories.Mdss;

public interface IAdvancedSettingsRepository
{
    Task<GlobalLowsideConfiguration?> GetGlobalLowsideConfiguration(CancellationToken cancellationToken = default);
    Task<bool> SetGlobalLowsideConfiguration(GlobalLowsideConfiguration configuration, CancellationToken cancellationToken = default);
    Task<bool> DisableGlobalLowsideConfiguration(CancellationToken cancellationToken = default);
    Task<GlobalHighsideConfiguration?> GetGlobalHighsideConfiguration(CancellationToken cancellationToken = default);
    Task<bool> SetGlobalHighsideConfiguration(GlobalHighsideConfiguration configuration, CancellationToken cancellationToken = default);
    Task<bool> DisableGlobalHighsideConfiguration(CancellationToken cancellationToken = default);
}
