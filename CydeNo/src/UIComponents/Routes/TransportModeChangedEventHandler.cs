/*
 * The handler signature for events that carry TransportModeChangedEventArgs.
 */
namespace CydeNo.UIComponents.Routes
{
    public delegate void TransportModeChangedEventHandler(object sender, TransportModeChangedEventArgs e);
}
