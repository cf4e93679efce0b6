namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the gesture event.
    /// </summary>
    /// <param name="sender">The source of the gesture.</param>
    /// <param name="args">The event data.</param>
    public delegate void MapGestureEventHandler(object sender, MapGestureEventArgs args);
}
