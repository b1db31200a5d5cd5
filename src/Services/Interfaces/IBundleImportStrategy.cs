using Mddso.Common.Services.Classes;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// The caller's import of a downloaded bundle (context.BundlePath) into its own storage.
/// </summary>
public interface IBundleImportStrategy
{
    Task Import(CrossDomainBundleContext context, CancellationToken cancellationToken);
}
