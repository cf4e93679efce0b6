namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents the method that will handle the LocationChanged event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">Event data.</param>
    public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);
}
