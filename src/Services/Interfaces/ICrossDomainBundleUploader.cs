using Mddso.Common.Events;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Takes a bundle announced by the other domain through download and import.
/// </summary>
public interface ICrossDomainBundleUploader
{
    Task StartUpload(CrossDomainBundleReceivedEvent e, CancellationToken cancellationToken = default);
}
