/*
 * Reads the highside configuration: one entry per lowside storage from one repository, and the
 * global settings from the advanced settings repository.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Mdss;
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// The receiving side's configuration: one entry per paired lowside storage, plus the global switch.
/// </summary>
public sealed class HighsideConfigService(
    IHighsideConfigurationRepository highsideConfigurationRepository,
    IAdvancedSettingsRepository advancedSettingsRepository) : IHighsideConfigService
{
    public async Task<HighsideConfiguration?> GetHighsideConfigByLowsideStorageName(string lowsideStorageName, bool validOnly, CancellationToken cancellationToken = default)
    {
        var configuration = await highsideConfigurationRepository.GetByLowsideStorageName(lowsideStorageName, cancellationToken);
        // With validOnly true, a found entry marked Valid false comes back as null; a missing
        // entry is null either way, and with validOnly false an invalid entry is returned.
        return validOnly && configuration is { Valid: false } ? null : configuration;
    }

    public Task<GlobalHighsideConfiguration?> GetGlobalHighsideConfig(CancellationToken cancellationToken = default)
        => advancedSettingsRepository.GetGlobalHighsideConfiguration(cancellationToken);
}
