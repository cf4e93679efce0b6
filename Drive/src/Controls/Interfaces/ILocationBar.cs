using System;
using System.Windows;
using System.Windows.Input;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for LocationBar.
    /// </summary>
    public interface ILocationBar : IDrawerControl
    {
        /// <summary>
        /// Raised when the bar is tapped. This event is separate from the drag manipulation events
        /// below.
        /// </summary>
        event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// Raised during manipulation.
        /// </summary>
        event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        /// <summary>
        /// Raised when manipulation ends.
        /// </summary>
        event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        string Text { set; }

        /// <summary>
        /// Gets or sets a value indicating if the day mode is active or not.
        /// </summary>
        bool IsDayMode { set; }

        /// <summary>
        /// Gets or sets the parent control's orientation.
        /// </summary>
        Microsoft.Phone.Controls.PageOrientation Orientation { set; }


        /// <summary>
        /// Gets or sets the control's visibility.
        /// </summary>

        new Visibility Visibility { set; }

        /// <summary>
        /// Gets the visible height.
        /// </summary>
        /// <returns>The control's visible height.</returns>
        double GetVisibleHeight();

        /// <summary>
        /// Sets the control state.
        /// </summary>
        /// <param name="state">New state.</param>
        void SetState(LocationBarState state);
    }
}
