/*
 * Serializable outcome states of a discovery request, with NotApplicable as the default zero
 * value.
 */
namespace Mddso.Common.Events.Discovery;

[Serializable]
public enum DiscoveryRequestFinishedState
{
    NotApplicable,
    Cancelled,
    StorageDiscoveryCompleted,
    DirectoryDiscoveryCompleted,
    StorageDiscoveryFailed,
    DirectoryDiscoveryFailed,
    DiscoveryFinished
}
