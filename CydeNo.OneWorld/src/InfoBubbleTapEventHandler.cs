namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a method that will handle the Tap event of info bubble.
    /// </summary>
    /// <param name="sender">The source of the tap action.</param>
    /// <param name="args">The event data.</param>
    public delegate void InfoBubbleTapEventHandler(object sender, InfoBubbleTapEventArgs args);
}
