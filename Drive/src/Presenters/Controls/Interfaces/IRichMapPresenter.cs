/*
 * Contract for the map presenter that other controls here work through. It exposes the IRichMap
 * and its camera values, moves the view, sets the viewport and transform centre, and adds and
 * removes icons and routes. It shows guidance, My Route and commute overlays, converts between geo
 * and pixel points, and saves or restores state. Gesture and camera changes come back as events,
 * and write-only flags switch on-map controls and traffic.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using System.Windows.Input;
using Drive.Controls;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;

namespace Drive.Presenters.Controls.Interfaces
{
    public interface IRichMapPresenter
    {
        event EventHandler<EventArgs> UserZoomLevelChanged;
        event EventHandler<EventArgs> AnimationDone;
        event EventHandler<MapPitchChangedEventArgs> PitchChanged;
        event EventHandler<MapHeadingChangedEventArgs> HeadingChanged;
        event EventHandler<EventArgs> PanningStarted;
        event EventHandler<EventArgs> PinchStarted;
        event EventHandler<EventArgs> PanningEnded;
        /// <summary>
        /// Tap sends the tapped map objects as an IEnumerable of IMapObject.
        /// </summary>
        event EventHandler<EventArgs<IEnumerable<IMapObject>>> Tap;
        event EventHandler<MapCenterChangedEventArgs> CenterChanged; 
        event EventHandler<EventArgs> BackToMyPositionTapped;
        event EventHandler<GestureEventArgs> CompassButtonTapped;
        event EventHandler<EventArgs> HelicopterViewTapped;

        event EventHandler<MapTransformCenterChangedEventArgs> TransformCenterChanged;

        /// <summary>
        /// A plain EventHandler with no data, unlike TransformCenterChanged, which carries
        /// MapTransformCenterChangedEventArgs.
        /// </summary>
        event EventHandler BeforeTransformCenterChanged;

        IRichMap Map { get; }

        /// <summary>
        /// ZoomLevel, Heading, PerspectiveAngle and Center are settable; Pitch is read-only and,
        /// within this contract, changes only through the MoveTo overload that takes it.
        /// </summary>
        double ZoomLevel { get; set; }
        double Heading { get; set; }
        double Pitch { get; }
        Perspective PerspectiveAngle { get; set; }
        GeoCoordinate Center { get; set; }
        /// <summary>
        /// Read-only; the viewport is changed through SetViewport.
        /// </summary>
        bool HasUserInteraction { get; }
        Rect Viewport { get; }

        /// <summary>
        /// Write-only, so callers cannot read these switches back through this contract.
        /// </summary>
        bool WatermarkVisible { set; }
        bool ZoomButtonsVisible { set; }
       
        bool CompassButtonVisibile { set; }
        bool HelicopterViewButtonVisibile { set; }

        ITrafficControl TrafficControl { get; }
        /// <summary>
        /// TrafficEventsTapEnabled and Force2DMode can be read back; TrafficFlowEnabled is
        /// write-only.
        /// </summary>
        bool TrafficEventsTapEnabled { set; get; }
        bool Force2DMode { get; set; }

        bool TrafficFlowEnabled { set; }
        /// <summary>
        /// Each overload adds one camera value in the order position, zoom, heading, pitch; all
        /// default to Animation.None.
        /// </summary>
        void MoveTo(GeoCoordinate position, Animation animation = Animation.None);
        void MoveTo(GeoCoordinate position, double zoomLevel, Animation animation = Animation.None);
        void MoveTo(GeoCoordinate position, double zoomLevel, double heading, Animation animation = Animation.None);
        void MoveTo(GeoCoordinate position, double zoomLevel, double heading, double pitch, Animation animation = Animation.None);
        void CancelAnimation();
        /// <summary>
        /// Size here is System.Windows.Size; transitionTime defaults to 0.0.
        /// </summary>
        void SetViewport(Rect viewport, Size rawMapSize, bool isFullScreen, double transitionTime = 0.0);
        void SetTrafficHelicopterView(bool isHelicopterView, TrafficRequestState trafficState);
        /// <summary>
        /// Both centre setters return bool; only the relative one makes the callback optional,
        /// defaulting to null.
        /// </summary>
        bool SetRelativeTransformedCenter(Point transformedCenter, Action callback = null);
        bool SetAbsoluteTransformedCenter(Point transformedCenter, Action callback);
        /// <summary>
        /// margin is a Thickness applied around the geo rectangle.
        /// </summary>
        void ZoomToRect(IGeoRect rect, Thickness margin, Animation animation);
        
        void SetMapControlsVisibility(bool visible);
        
        /// <summary>
        /// Slide durations default to 0.0.
        /// </summary>
        void SlideInBackToMyPosition(double duration = 0.0);
        void SlideOutBackToMyPosition(double duration = 0.0);

        void SlideInBatteryIcon(double duration = 0.0);
        void SlideOutBatteryIcon(double duration = 0.0);

        void ResetBatteryIconVerticalPositionOffset();

        void SetCompassButtonEnabled(bool isEnabled);
        void SetupColorScheme();

        /// <summary>
        /// SaveStateTo and LoadStateFrom use a caller's dictionary; PersistState and
        /// LoadPersistedState take none, and the latter returns bool.
        /// </summary>
        void SaveStateTo(IDictionary<string, object> state);
        void LoadStateFrom(IDictionary<string, object> state);
        void PersistState();
        bool LoadPersistedState();

        void Terminate();

        /// <summary>
        /// This overload returns the IMapIcon it creates, and callers must keep it because
        /// RemoveIcon takes that icon object.
        /// </summary>
        IMapIcon AddIcon(GeoCoordinate position, string iconPath);
        void AddIcon(IMapIcon icon);
        void RemoveIcon(IMapIcon icon);

        /// <summary>
        /// AddRoute returns the IMapRoute that RemoveRoute takes, so callers keep it to remove the
        /// route later.
        /// </summary>
        IMapRoute AddRoute(IRoute route);
        void RemoveRoute(IMapRoute mapRoute);

        void ShowGuidance();
        void RemoveGuidance();

        void InvalidateMap();

        void ShowMyRoute();
        void RemoveMyRoute();

        /// <summary>
        /// Only the show call needs an ICommuteOverview; HideMyCommuteOverview takes nothing.
        /// </summary>
        void ShowMyCommuteOverview(ICommuteOverview commuteOverview);
        void HideMyCommuteOverview();

        void StartInteractiveCompass();
        void StopInteractiveCompass();

        void DisablePanAndPinch();
        void EnablePanAndPinch();

        /// <summary>
        /// These use Windows.Foundation.Point, not the System.Windows.Point taken by the
        /// transform-centre setters.
        /// </summary>
        Windows.Foundation.Point GeoToPixel(IGeoCoordinates geoCoordinates);
        IGeoCoordinates PixelToGeo(Windows.Foundation.Point point);
    }
}
