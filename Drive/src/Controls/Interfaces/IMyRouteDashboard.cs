using System;
using System.Windows.Media;
using System.Windows.Controls;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for MyRoutesDashboard.
    /// </summary>
    public interface IMyRouteDashboard : IDrawerControl
    {
        /// <summary>
        /// Raised when slide in animation is completed.
        /// </summary>
        event EventHandler SlideInCompleted;

        /// <summary>
        /// The controls that are contained.
        /// </summary>
        UIElementCollection Items { get; }

        /// <summary>
        /// Shows a generic message.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="foreground">The message's font color.</param>
        /// <param name="background">The message's background.</param>
        void ShowMessage(string message, Brush foreground, Brush background);


        /// <summary>
        /// Slides in the dashboard from the top.
        /// </summary>
        /// <param name="duration">Duration of the animation.</param>
        void SlideIn(double duration);


        /// <summary>
        /// Slides out the dashboard from the top.
        /// </summary>
        /// <param name="duration">Duration of the animation.</param>
        void SlideOut(double duration);


        /// <summary>
        /// Whether the dashboard is visible or not.
        /// </summary>
        /// <returns>True if it is visible.</returns>
        bool IsVisible();
    }
}
