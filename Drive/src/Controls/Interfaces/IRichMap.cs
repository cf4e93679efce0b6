using System;
using System.Device.Location;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using Drive.FrameworkExtensions;
using System.Windows.Controls;
using Drive.Services.Interfaces;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// The map control with its overlay buttons and traffic layers. It takes part in drawer
    /// movement through IDrawerControl.
    /// </summary>
    public interface IRichMap : IDrawerControl
    {
        /// <summary>
        /// Aggregated MapExtension events that contain the event source.
        /// </summary>
        event EventHandler<ManipulationStartedEventArgs> MapManipulationStarted;
        /// <summary>
        /// These carry the same argument types as the first manipulation event and are raised in
        /// started, delta, completed order.
        /// </summary>
        event EventHandler<ManipulationDeltaEventArgs> MapManipulationDelta;
        event EventHandler<ManipulationCompletedEventArgs> MapManipulationCompleted;

        /// <summary>
        /// Events for touch started / ended on the map.
        /// </summary>
        event MouseEventHandler MapTouchStarted;
        /// <summary>
        /// Paired with MapTouchStarted. Handlers should expect one end for each start.
        /// </summary>
        event MouseEventHandler MapTouchEnded;

        /// <summary>
        /// Modified map center event.
        /// </summary>
        new event EventHandler<MapTransformCenterChangedEventArgs> TransformCenterChanged;

        /// <summary>
        /// Fired before the map transform center was changed.
        /// </summary>
        event EventHandler BeforeTransformCenterChanged;

        /// <summary>
        /// The bool carries the new value of TrafficFlowEnabled.
        /// </summary>
        event EventHandler<EventArgs<bool>> TrafficFlowEnabledChanged;

        /// <summary>
        /// The bool carries the new value of TrafficOnRouteEnabled.
        /// </summary>
        event EventHandler<EventArgs<bool>> TrafficOnRouteEnabledChanged;

        /// <summary>
        /// Raised when the traffic error bar is tapped.
        /// </summary>
        event EventHandler<GestureEventArgs> TrafficErrorBarTap;

        /// <summary>
        /// The bool carries the new value of IsFullScreen.
        /// </summary>
        event EventHandler<EventArgs<bool>> FullScreenChanged;

        /// <summary>
        /// Gets a value indicating whether the map is in fullscreen mode.
        /// </summary>
        bool IsFullScreen { get; }

        /// <summary>
        /// Gets sets the center.
        /// </summary>
        GeoCoordinate Center { get; set; }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        double Heading { get; set; }

        /// <summary>
        /// Gets or sets the pitch.
        /// </summary>
        double Pitch { get; set; }

        /// <summary>
        /// Gets or sets the map's zoom level.
        /// </summary>
        double ZoomLevel { get; set; }

        /// <summary>
        /// Gets a handle to the compass button.
        /// </summary>
        ICompassButton CompassButton { get; }

        /// <summary>
        /// Gets a handle to the zoom buttons.
        /// </summary>
        IZoomButtons ZoomButtons { get; }

        /// <summary>
        /// Gets a handle to the overview button.
        /// </summary>
        IMapImageButton HelicopterViewButton { get; }

        /// <summary>
        /// Gets the viewport.
        /// </summary>
        Rect Viewport { get; }

        /// <summary>
        /// Gets the RawMapControl.
        /// </summary>
        Microsoft.Phone.Maps.Controls.Map RawMapControl { get; }

        /// <summary>
        /// Gets Map extension.
        /// </summary>
        MapExtensionWithGestures MapExtension { get; }

        /// <summary>
        /// Gets the RawTrafficControl.
        /// </summary>
        TrafficControl RawTrafficControl { get; }

        /// <summary>
        /// Gets or sets the watermark visibility.
        /// </summary>
        Visibility WatermarkVisibility { set; }

        /// <summary>
        /// Gets or sets the zoom buttons visibility.
        /// </summary>
        Visibility ZoomButtonsVisibility { set; }

        /// <summary>
        /// Gets or sets the compass button visibility.
        /// </summary>
        Visibility CompassButtonVisibility { set; }

        /// <summary>
        /// Gets or sets the helicopter button visibility.
        /// </summary>
        Visibility HelicopterViewButtonVisibility { set; }

        /// <summary>
        /// Traffic along the route and general traffic flow can be switched independently. The
        /// matching Changed events report each switch.
        /// </summary>
        bool TrafficOnRouteEnabled { get; set; }
        bool TrafficFlowEnabled { get; set; }
        /// <summary>
        /// Visibility of the overlay map buttons as a group.
        /// </summary>
        Visibility MapButtonsVisibility { get; set; }
        
        /// <summary>
        /// Whether traffic event markers respond to taps.
        /// </summary>
        bool TrafficEventsTapEnabled { get; set; }
        

        /// <summary>
        /// Makes sure the traffic tiles are the last element in the map
        /// </summary>
        void SetupTrafficTiles();

        /// <summary>
        /// Updates the map's traffic loading indicator for the given request state.
        /// </summary>
        void SetTrafficProgressState(TrafficRequestState state);

        /// <summary>
        /// Shows a dialog for the given traffic error. The action is supplied by the caller.
        /// </summary>
        void ShowTrafficErrorDialog(TrafficErrors error, Action action);

        /// <summary>
        /// Sets the visibility of controlsToChange
        /// </summary>
        void SetMapControlsVisibility(bool visible);

        /// <summary>
        /// Sets map controls color according to the current mode.
        /// </summary>
        /// <param name="isSatelite">Whether the map is in aerial mode.</param>
        /// <param name="isDayMode">Day/night mode.</param>
        void SetupControlsColor(bool isSatelite, bool isDayMode);

        /// <summary>
        /// Sets new viewport.
        /// </summary>
        /// <param name="viewport">Canvas's viewport.</param>
        /// <param name="rawMapSize">Full inner map size.</param>
        /// <param name="isFullScreen">Whether we want the map in fullscreen mode.</param>
        /// <param name="transitionTime">Transition time in seconds.</param>
        void SetViewport(Rect viewport, Size rawMapSize, bool isFullScreen, double transitionTime = 0.0);

        /// <summary>
        /// Sets Absolute Transformed Center with response handling.
        /// </summary>
        /// <param name="transformedCenter">Transformed Center.</param>
        /// <param name="callback">Callback action.</param>
        /// <returns>True if the change did happen.</returns>
        bool SetAbsoluteTransformedCenter(Point transformedCenter, Action callback);

        /// <summary>
        /// Sets Relative Transformed Center with response handling.
        /// </summary>
        /// <param name="transformedCenter">Transformed Center.</param>
        /// <param name="callback">Callback action.</param>
        /// <returns>True if the change did happen.</returns>
        bool SetRelativeTransformedCenter(Point transformedCenter, Action callback = null);

        /// <summary>
        /// Creates new BackToMyPosition control.
        /// </summary>
        /// <returns>New back to my position control.</returns>
        IBackToMyPosition CreateBackToMyPosition();

        /// <summary>
        /// Creates new Battery item.
        /// </summary>
        /// <returns>New battery icon.</returns>
        IBatteryIcon CreateBatteryIcon();

        /// <summary>
        /// Offsets the vertical position from what the BatteryIcon is already at.
        /// </summary>
        /// <param name="yPixels">2.0 would mean offset it +2 pixels more lower than it already is at</param>
        void OffsetBatteryIconVerticalPosition(double yPixels);

        /// <summary>
        /// Resets the BatteryIcon's vertical position one to what it was before the offsetting.
        /// </summary>
        void ResetBatteryIconVerticalPositionOffset();
    }
}
