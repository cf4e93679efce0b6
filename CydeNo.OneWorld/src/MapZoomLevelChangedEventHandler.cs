namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the map zoom level changed event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">Event data.</param>
    public delegate void MapZoomLevelChangedEventHandler(object sender, MapZoomLevelChangedEventArgs args);
}
