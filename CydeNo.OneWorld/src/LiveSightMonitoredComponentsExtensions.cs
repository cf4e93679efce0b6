/*
 * Helpers for combining LiveSightMonitoredComponents flags. Each one returns a new value, because
 * the enum is a value type. IsSet requires every bit of flags, so asking for two flags when only
 * one is set gives false, and an empty (0) flags value always gives true.
 */
namespace CydeNo.OneWorld
{
    internal static class LiveSightMonitoredComponentsExtensions
    {
        public static bool IsSet(this LiveSightMonitoredComponents obj, LiveSightMonitoredComponents flags)
        {
            return ((obj & flags) == flags);
        }

        public static LiveSightMonitoredComponents Set(this LiveSightMonitoredComponents obj, LiveSightMonitoredComponents flags)
        {
            return (obj | flags);
        }

        public static LiveSightMonitoredComponents Clear(this LiveSightMonitoredComponents obj, LiveSightMonitoredComponents flags)
        {
            return (obj & ~flags);
        }
    }
}
