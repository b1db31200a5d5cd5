/*
 * Serializable scan trigger type: instant, scheduled or real-time; Instant is zero.
 */
namespace Mddso.Common.Events;


[Serializable]
public enum ScanTypeMessage
{
    Instant,
    Scheduled,
    RealTime
}
