namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the LiveSight status event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">Event data.</param>
    public delegate void LiveSightStatusEventHandler(object sender, LiveSightStatusEventArgs args);
}
