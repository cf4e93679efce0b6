using System;
using System.Windows.Input;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for Back To My Position.
    /// </summary>
    public interface IBackToMyPosition
    {
        /// <summary>
        /// Raised when the button is tapped.
        /// </summary>
        event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// Gets or sets a value indicating whether the icon's should highlight.
        /// </summary>
        bool IsLocationEnabled { set; }

        /// <summary>
        /// Gets or sets a value indicating whether day mode is enabled.
        /// </summary>
        bool IsDayMode { set; }

        /// <summary>
        /// Gets or sets a value indicating is GPS works.
        /// </summary>
        bool HasGps { set; }

        /// <summary>
        /// Gets or sets the angle that the arrow should be.
        /// </summary>
        double Angle { set; }

        /// <summary>
        /// Gets or sets the crow-fly dsitance to the destination position.
        /// </summary>
        string Distance { set; }

        /// <summary>
        /// Gets or sets the distance measure unit.
        /// </summary>
        string Unit { set; }

        /// <summary>
        /// Slide in.
        /// </summary>
        /// <param name="duration">Animation duration.</param>
        void SlideIn(double duration);

        /// <summary>
        /// Slide out.
        /// </summary>
        /// <param name="duration">Animation duration.</param>
        void SlideOut(double duration);
    }
}
