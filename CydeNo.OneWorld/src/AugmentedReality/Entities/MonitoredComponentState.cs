/*
 * Lists four states a monitored component can hold; Ready, being first, is the default 0.
 */
namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    internal enum MonitoredComponentState
    {
        Ready,
        Waiting,
        Disabled,
        Error
    }
}
