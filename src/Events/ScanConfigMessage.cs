/*
 * Serializable scan-configuration message type that declares no members.
 */
namespace Mddso.Common.Events;

[Serializable]
public sealed class ScanConfigMessage
{
}
