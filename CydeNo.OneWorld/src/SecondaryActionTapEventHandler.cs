namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the SecondaryActionTap event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">The event data.</param>
    public delegate void SecondaryActionTapEventHandler(object sender, SecondaryActionTapEventArgs args);
}
