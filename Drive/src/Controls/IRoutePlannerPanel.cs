using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Nokia.CALTATO;
using UnitSystem = Drive.Entities.UnitSystem;

namespace Drive.Controls
{
    /// <summary>
    /// The route planning panel placed over the map. It owns the destination browser, the route
    /// options preview and the start navigation button.
    /// </summary>
    public interface IRoutePlannerPanel
    {
        /// <summary>
        /// Raised when a new destination is selected in the destination browser.
        /// </summary>
        event EventHandler<EventArgs> DestinationBrowserSelectionChanged;

        /// <summary>
        /// Raised when clicking the Directions button opens the destination browser.
        /// </summary>
        event RoutedEventHandler DirectionsButtonClick;

        /// <summary>
        /// Raised when clicking the Select Destination button opens the destination browser.
        /// </summary>
        event RoutedEventHandler SelectDestinationButtonClick;

        /// <summary>
        /// Raised when the route options preview is tapped.
        /// </summary>
        event RoutedEventHandler RouteOptionsLiteTap;

        /// <summary>
        /// Currently selected destination.
        /// </summary>
        Destination SelectedDestination { get; }

        /// <summary>
        /// Currently selected destination's index.
        /// </summary>
        int SelectedDestinationIndex { get; }

        /// <summary>
        /// The map whose viewport the panel adjusts.
        /// </summary>
        IRichMap Map { get; set; }

        /// <summary>
        /// The panel's layout follows this orientation, and IsLandscape reports it.
        /// </summary>
        PageOrientation Orientation { get; set; }

        /// <summary>
        /// The page that hosts this panel.
        /// </summary>
        ApplicationPage ParentPage { get; set; }

        /// <summary>
        /// IsMaximized reflects the most recent SetMaximizedState call.
        /// </summary>
        bool IsLandscape { get; }

        bool IsMaximized { get; }

        Visibility Visibility { get; set; }

        DestinationBrowser DestinationsBrowser { get; }

        RouteOptionsPreview RouteOptionsPreview { get; }

        Button StartNavigationButton { get; }

        /// <summary>
        /// Gets the route information panel.
        /// </summary>
        RouteInfo RouteDetails { get; }

        /// <summary>
        /// Adjusts the available space left by the route planner panel.
        /// </summary>
        void AdjustViewport();

        /// <summary>
        /// Loads previously saved state.
        /// </summary>
        void LoadStateFrom(IDictionary<string, object> state);


        /// <summary>
        /// Saves current state.
        /// </summary>
        void SaveStateTo(IDictionary<string, Object> state);


        /// <summary>
        /// Sets the visibility of the destination browser panel.
        /// </summary>
        /// <param name="visible">New visibility state.</param>
        void SetBrowseUIVisible(bool visible);


        /// <summary>
        /// Sets the UI in commute edit destination selection mode.
        /// </summary>
        void SetCommuteEditDestinationSelectionUI();


        /// <summary>
        /// Sets the license error panel's visibility.
        /// </summary>
        /// <param name="visible">Visibility.</param>
        void SetLicenseErrorPanelVisible(bool visible);

        /// <summary>
        /// Sets the UI status according to license state.
        /// </summary>
        /// <param name="isRouteLicensed">License state.</param>
        void SetLicenseState(bool isRouteLicensed);

        /// <summary>
        /// Sets panel to maximized/minimized state.
        /// </summary>
        /// <param name="isMaximized">Target state of the panel.</param>
        /// <param name="useAnimation">To animate or not to animate that is the question?</param>
        /// <param name="panelAnimationDelayMs">Animation delay if useAnimation is true, panel animation will be 400ms then which is longest.</param>
        void SetMaximizedState(bool isMaximized, bool useAnimation = true, int panelAnimationDelayMs = 0);


        /// <summary>
        /// Sets the visibility of the reverse geocoding panel.
        /// </summary>
        /// <param name="visible">True: visible.</param>
        void SetReverseGeoCodingUIVisible(bool visible);


        /// <summary>
        /// Sets the visibility of the searching route panel.
        /// </summary>
        /// <param name="visible">True: visible</param>
        void SetRouteCalculationUIVisible(bool visible);


        /// <summary>
        /// Sets the route basic info.
        /// </summary>
        /// <param name="route">Route.</param>
        void SetRouteInfo(IRoute route, UnitSystem unit);


        /// <summary>
        /// Sets the visibility of the view options.
        /// </summary>
        /// <param name="visible">True: visible</param>
        void SetRouteOptionsPreviewVisible(bool visible);


        /// <summary>
        /// Sets the visibility of the route preview panel.
        /// </summary>
        /// <param name="visible">True: visible.</param>
        void SetRoutePreviewUIVisible(bool visible);
    }
}
