namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the Status Change event of the location provider.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="args">The event data.</param>
    public delegate void LocationStatusChangedEventHandler(object sender, LocationStatusChangeEventArgs args);
}
