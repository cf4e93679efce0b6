/*
 * There are two analytics event kinds, and ActivityEvent is zero, the default value.
 */
namespace CydeNo.Services.Analytics
{
    public enum EventType
    {
        ActivityEvent,
        PrimaryDataEvent
    }
}
