namespace CydeNo.OneWorld.Venue.Controls
{
    /// <summary>
    /// Represents a method that will handle VenueSelected event.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event data.</param>
    public delegate void VenueSelectedEventHandler(object sender, VenueSelectedEventArgs e);
}
