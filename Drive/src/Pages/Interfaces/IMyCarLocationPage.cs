namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Drive.Controls;
    using Drive.Controls.Interfaces;
    using Drive.FrameworkExtensions;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// Interface for MyCarLocationPage.
    /// </summary>
    public interface IMyCarLocationPage : IPage
    {
        /// <summary>
        /// Occurs when the "get directions" menu item is clicked.
        /// </summary>
        event RoutedEventHandler GetDirectionsItemClick;

        /// <summary>
        /// Occurs when the "Point me there" menu item is clicked.
        /// </summary>
        event RoutedEventHandler PointMeThereItemClick;

        /// <summary>
        /// Occurs when the "Details" menu item is clicked.
        /// </summary>
        event RoutedEventHandler DetailsItemClick;

        /// <summary>
        /// Occurs when the "Share" menu item is clicked.
        /// </summary>
        event RoutedEventHandler ShareItemClick;

        /// <summary>
        /// Occurs when the "Pin to Start" menu item is clicked.
        /// </summary>
        event RoutedEventHandler PinToStartItemClick;

        /// <summary>
        /// Occurs when the map control viewport becomes ready after its first time rendering.
        /// </summary>
        event EventHandler MapViewportReady;

        /// <summary>
        /// Gets the root panel of the page.
        /// </summary>
        Panel RootPanel { get; }

        /// <summary>
        /// Gets or sets the page visibility.
        /// </summary>
        Visibility Visibility { get; set; }

        /// <summary>
        /// Sets the address.
        /// </summary>
        string Address { set; }

        /// <summary>
        /// Pin to start state is set here
        /// </summary>
        bool IsPinnedToStart { set; }

        /// <summary>
        /// Gets a rich map control.
        /// </summary>
        IRichMap Map { get; }

        /// <summary>
        /// Puts the UI to a state where user can't do any interaction on it.
        /// </summary>
        void ShowDisabledUI();

        /// <summary>
        /// Puts the UI to a normal state.
        /// </summary>
        void ShowNormalUI();

        /// <summary>
        /// Puts the UI to a state where user can't do any interaction on it, while the car location data is being saved.
        /// </summary>
        void ShowSavingCarLocationUI();

        /// <summary>
        /// Update the map control size according to the UI element sizes on the layout.
        /// </summary>
        /// <param name="animationDuration">The map center animation duration. If set to 0, no animation is applied.</param>
        void UpdateMapViewport(double animationDuration = 0d);

        /// <summary>
        /// Gets the panorama drawer.
        /// </summary>
        PanoramaDrawer PanoramaDrawer { get; }

        /// <summary>
        /// Sets the distance from current position to my car location
        /// </summary>
        /// <param name="meters">The distance to my car location.</param>
        void SetDistanceToMyCarLocation(double meters);
        /// <summary>
        /// Slide in PanoramaDrawer on top of the rest
        /// </summary>
        void SlideInPanoramaDrawer();

        /// <summary>
        /// Slide out PanoramaDrawer on top of the rest
        /// </summary>
        void SlideOutPanoramaDrawer();
    }
}
