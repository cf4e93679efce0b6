using System;
using System.Windows.Input;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for the top control of the drawer menu.
    /// </summary>
    public interface IDrawerTopControl
    {
        /// <summary>
        /// Raised when the user holds on the control.
        /// </summary>
        event EventHandler<GestureEventArgs> Hold;

        /// <summary>
        /// Gets the height of the control.
        /// </summary>
        double ControlHeight { get; }
    }
}
