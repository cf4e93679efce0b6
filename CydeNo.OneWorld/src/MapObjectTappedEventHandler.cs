namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the MapObject Tapped.
    /// </summary>
    /// <param name="sender">The source of the gesture.</param>
    /// <param name="args">The event data.</param>
    public delegate void MapObjectTappedEventHandler(object sender, MapObjectTappedEventArgs args);
}
