using System;
using System.Windows.Input;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for maneuver panel.
    /// </summary>
    public interface IManeuverPanel : IDrawerControl
    {
        /// <summary>
        /// Raised when the user taps the panel.
        /// </summary>
        new event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// Sets true when the user has GPS data to better show the face of this panel.
        /// </summary>
        bool HasGPS { set; }

        /// <summary>
        /// Gets or sets the maneuver image source.
        /// </summary>
        Uri ImageSourceUri { set; }

        /// <summary>
        /// Gets or sets the next piece of the route. Distance.
        /// </summary>
        string NextDistanceUnit { set; }

        /// <summary>
        /// Gets or sets the next piece of the route. Distance.
        /// </summary>
        string NextDistanceValue { set; }

        /// <summary>
        /// Gets or sets the next piece of the route. Street.
        /// </summary>
        string NextStreetName { set; }

        /// <summary>
        /// Gets or sets the current page orientation.
        /// </summary>
        Microsoft.Phone.Controls.PageOrientation Orientation { set; }

        /// <summary>
        /// Gets the height visible on screen.
        /// </summary>
        /// <returns>The in pixels.</returns>
        double GetVisibleHeight();
    }
}
