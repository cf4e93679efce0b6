using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for drawer menu.
    /// </summary>
    public interface IDrawerMenu : IDrawerControl
    {
        /// <summary>
        /// Raised when a manipulation starts.
        /// </summary>
        event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        /// <summary>
        /// Raised while the manipulation continues.
        /// </summary>
        event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        /// <summary>
        /// Raised when the manipulation ends.
        /// </summary>
        event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>
        /// Used to register for size change event (Width and Height).
        /// </summary>
        new event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// Fired upon drawer menu opening.
        /// </summary>
        event EventHandler Opened;

        /// <summary>
        /// Fired upon drawer menu closing.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Raised by the buttons that ShowStopNavigationButton and ShowStopMyRouteAssistanceButton
        /// show or hide.
        /// </summary>
        event RoutedEventHandler StopNavigationButtonClick;
        event RoutedEventHandler StopMyRouteAssistanceButtonClick;

        /// <summary>
        /// Gets or sets the closing mask.
        /// </summary>
        Geometry Clip { get; set; }

        /// <summary>
        /// Gets the control's drawn height.
        /// </summary>
        new double ActualHeight { get; }

        /// <summary>
        /// Gets the control's drawn width.
        /// </summary>
        new double ActualWidth { get; }

        /// <summary>
        /// Gets the current state of the navigation panel.
        /// </summary>
        DrawerMenuState CurrentDrawerMenuState { get; }

        /// <summary>
        /// Gets or sets cache mode for all menu groups.
        /// </summary>
        CacheMode Cache { set; }

        /// <summary>
        /// Sets the controls orientation.
        /// </summary>
        /// <param name="orientation">New orientation.</param>
        void SetOrientation(PageOrientation orientation);

        /// <summary>
        /// Checks if the drawer menu is open.
        /// </summary>
        /// <returns>True if open, false otherwise.</returns>
        bool IsOpen();

        /// <summary>
        /// Checks if the drawer menu is closed.
        /// </summary>
        /// <returns>True if closed, false otherwise.</returns>
        bool IsClosed();

        /// <summary>
        /// Checks if the Drawer Menu is in Fullscreen mode.
        /// </summary>
        /// <returns>True if in Fullscreen mode</returns>
        bool IsFullscreen();

        /// <summary>
        /// Use to avoid the first Canvas.Top animation lag.
        /// </summary>
        void StartUp();

        /// <summary>
        /// Starts opening animation.
        /// </summary>
        /// <param name="useAnimation">True if animation is needed.</param>
        void Open(bool useAnimation = true);

        /// <summary>
        /// Starts closing animation.
        /// </summary>
        /// <param name="useAnimation">True if animation is needed.</param>
        void Close(bool useAnimation = true);

        /// <summary>
        /// Starts closing non updatable panels.
        /// </summary>
        /// <param name="useAnimation">True if animation is needed.</param>
        void Fullscreen(bool useAnimation = true);

        /// <summary>
        /// Gets the height of the panel available on screen.
        /// </summary>
        /// <returns>The visible height in pixels.</returns>
        double GetVisibleHeight();

        /// <summary>
        /// Revalidates the Menu grid.
        /// </summary>
        void UpdateMenuGridLayout();

        /// <summary>
        /// Adds a drawer control to the list.
        /// </summary>
        /// <param name="control">Control to add</param>
        void SubscribeControl(IDrawerControl control);

        /// <summary>
        /// Removes a drawer control from the list.
        /// </summary>
        /// <param name="control">Control to remove</param>
        void UnsubscribeControl(IDrawerControl control);

        /// <summary>
        /// Adds a drawer control drag observer to the list.
        /// </summary>
        /// <param name="observer">Drag observer to add</param>
        void SubscribeControl(IDragObserver observer);


        /// <summary>
        /// Removes a drawer control from the list.
        /// </summary>
        /// <param name="control">Control to remove</param>
        void UnsubscribeControl(IDragObserver observer);


        /// <summary>
        /// Fakes manipulation of the drawer menu.
        /// </summary>
        /// <param name="e">Manipulation details</param>
        void FakeManipulationDelta(ManipulationDeltaEventArgs e);

        /// <summary>
        /// Finishes fake manipulation of the panel.
        /// </summary>
        /// <param name="e"></param>
        void FakeManipulationCompleted(ManipulationCompletedEventArgs e);

        /// <summary>
        /// Set the RootFrame for lifetime modification.
        /// </summary>
        /// <param name="frame">RootFrame.</param>
        void SetRootFrame(FrameworkElement frame);

        /// <summary>
        /// Shows or hides the Stop navigation button.
        /// </summary>
        /// <param name="visible">True for visible</param>
        void ShowStopNavigationButton(bool visible);

        /// <summary>
        /// Shows or hides the Stop myroute assistance button.
        /// </summary>
        /// <param name="visible">True for visible</param>
        void ShowStopMyRouteAssistanceButton(bool visible);
    }
}
