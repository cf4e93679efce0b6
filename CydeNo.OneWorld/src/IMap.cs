namespace CydeNo.OneWorld
{
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Maps.Controls;

    /// <summary>
    /// Represents the base map.
    /// </summary>
    public interface IMap
    {
        /// <summary>
        /// Occurs when the map center changes.
        /// </summary>
        event MapCenterChangedEventHandler CenterChanged;

        /// <summary>
        /// Occurs when the map view changes, regardless of whether the map has completed rendering.
        /// </summary>
        event EventHandler<MapViewChangedEventArgs> ViewChanged;

        /// <summary>
        /// Occurs when the map view begins to change.
        /// </summary>
        event EventHandler<MapViewChangingEventArgs> ViewChanging;

        /// <summary>
        /// Occurs when the map zoom level changes.
        /// </summary>
        event MapZoomLevelChangedEventHandler ZoomLevelChanged;

        /// <summary>
        /// Occurs when all tiles required for the map region map elements have been retrieved and downloaded.
        /// </summary>
        event EventHandler<MapResolveCompletedEventArgs> ResolveCompleted;

        /// <summary>
        /// Occurs when the map pitch changes.
        /// </summary>
        event EventHandler<MapPitchChangedEventArgs> PitchChanged;        

        /// <summary>
        /// Occurs when map marker tapped.
        /// </summary>
        event MapObjectTappedEventHandler ObjectTap;

        /// <summary>
        /// The tap event.
        /// </summary>
        event MapGestureEventHandler Tap;

        /// <summary>
        /// Occurs when occurs when the info bubble of a map object is tapped.
        /// </summary>
        event InfoBubbleTapEventHandler InfoBubbleTap;

        /// <summary>
        /// Occurs when occurs when the info bubble of a pan-and-scan map object is tapped.
        /// </summary>
        event InfoBubbleTapEventHandler PanAndScanInfoBubbleTap;

        /// <summary>
        /// Occurs when the info bubble of the position map object is tapped.
        /// </summary>
        event InfoBubbleTapEventHandler MyPositionInfoBubbleTap;

        /// <summary>
        /// Occurs when the info bubble of a public transit map object is tapped.
        /// </summary>
        event InfoBubbleTapEventHandler PublicTransitInfoBubbleTap;

        /// <summary>
        /// Occurs when the info bubble of a venue marker is tapped.
        /// </summary>
        event InfoBubbleTapEventHandler VenueInfoBubbleTap;

        /// <summary>
        /// Occurs when double tap was performed.
        /// </summary>
        event MapGestureEventHandler DoubleTap;

        /// <summary>
        /// Occurs when a hold is performed on the map.
        /// </summary>
        event EventHandler<MapGestureEventArgs> Hold;

        /// <summary>
        /// Occurs when the map theme changed.
        /// </summary>
        event EventHandler ThemeChanged;

        /// <summary>
        /// Occurs when the tracking mode changed.
        /// </summary>
        event EventHandler IsTrackingChanged;

        /// <summary>
        /// Occurs when the heads-up mode changed.
        /// </summary>
        event EventHandler IsHeadsUpChanged;

        /// <summary>
        /// Gets or sets center of the map.
        /// </summary>
        GeoCoordinate Center { get; set; }

        /// <summary>
        /// Gets or sets zoom level.
        /// Valid values: from 2 (world) to 20 (street level).
        /// </summary>
        double ZoomLevel { get; set; }

        /// <summary>
        /// Gets or sets heading value.
        /// Valid values: [0, 360].
        /// </summary>
        double Heading { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the map is in tracking mode.
        /// </summary>
        bool IsTracking { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the map is heads-up.
        /// </summary>
        bool IsHeadsUp { get; set; }

        /// <summary>
        /// Gets a value indicating whether the map view is changing.
        /// </summary>
        bool IsViewChanging { get; }

        /// <summary>
        /// Gets or sets theme type.
        /// </summary>
        /// <remarks>
        /// See <see cref="ThemeType"/> enumeration for all available options.
        /// </remarks>
        ThemeType Theme { get; set; }

        /// <summary>
        /// Gets or sets current map pitch.
        /// </summary>
        double Pitch { get; set; }

        /// <summary>
        /// Gets the visual root of this Xna.Map element.
        /// </summary>
        Panel VisualRoot { get; }

        /// <summary>
        /// Gets the map provider.
        /// </summary>
        string MapProvider { get; }

        /// <summary>
        /// Gets the map version;
        /// </summary>
        string MapVersion { get; }

        /// <summary>
        /// Gets the map pixel density.
        /// </summary>
        double MapPixelDensity { get; }

        /// <summary>
        /// Gets the layers collection.
        /// </summary>
        LayerCollection Layers { get; }

        /// <summary>
        /// Gets or sets the position used as the center of rotation and perspective projection during a Heading and Pitch transformation.
        /// <para>
        /// Note: if the value is not set explicitly the map assumes that heading and pitch are applied around the viewport center.
        /// </para>
        /// </summary>
        Point TransformCenter { get; set; }

        /// <summary>
        /// Gets or sets location source.
        /// </summary>
        ILocationSource LocationSource { get; set; }

        /// <summary>
        /// Gets the info bubble selector.
        /// </summary>
        InfoBubbleTemplateResolver InfoBubbleTemplateResolver { get; }

        /// <summary>
        /// Obtains the bounding box describing the region of the FilteredMapView of the map.
        /// </summary>
        /// <returns>The bounding box describing the region of the map view.</returns>
        Rect GetViewPixelBounds();

        /// <summary>
        /// Obtains the map objects at a location.
        /// </summary>
        /// <param name="point">Location to locate map objects.</param>
        /// <returns>List of map objects</returns>
        IList<IMapObject> GetMapObjects(Point point);

        /// <summary>
        /// Obtains the bounding box describing the area of the FilteredMapView of the map.
        /// </summary>
        /// <returns>The bounding box describing the area of the map view.</returns>
        LocationRectangle GetViewGeoBounds();

        /// <summary>
        /// Given a GeoCoordinate, obtains corresponding Point that represents the position on the map.
        /// If parameter value is already in Point format, it returns the same Point without any conversion.
        /// </summary>
        /// <param name="geoCoordinate">GeoCoordinates to be transformed.</param>
        /// <returns>The transformed Point.</returns>
        Point ConvertGeoCoordinateToViewportPoint(GeoCoordinate geoCoordinate);

        /// <summary>
        /// Given a viewport Point, converts the Point to a GeoCoordinate on the map.
        /// If the parameter is already in GeoCoordinates, it returns
        /// the same GeoCoordinates without any conversion.
        /// </summary>
        /// <param name="viewportPoint">Point to be transformed.</param>
        /// <returns>The transformed GeoCoordinate.</returns>
        GeoCoordinate ConvertViewportPointToGeoCoordinate(Point viewportPoint);

        /// <summary>
        /// Converts zoom scale value to actual floating point zoom level.
        /// </summary>
        /// <param name="zoomScale">Zoom scale value.</param>
        /// <returns>Floating point zoom level.</returns>
        double ConvertZoomScaleToZoomLevel(int zoomScale);

        /// <summary>
        /// Sets view to the specified center of the map.
        /// </summary>
        /// <param name="animationKind">Animation kind.</param>
        /// <param name="center">Map center.</param>
        void SetView(MapAnimationKind animationKind, GeoCoordinate center);

        /// <summary>
        /// Sets view to the specified center and zoom level of the map.
        /// </summary>
        /// <param name="animationKind">Animation kind.</param>
        /// <param name="center">Map center.</param>
        /// <param name="zoomLevel">Zoom level of the map.</param>
        void SetView(MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel);

        /// <summary>
        /// Sets view to the specified center, zoom level and heading of the map.
        /// </summary>
        /// <param name="animationKind">Animation kind.</param>
        /// <param name="center">Map center.</param>
        /// <param name="zoomLevel">Zoom level.</param>
        /// <param name="heading">Heading value of the map.</param>
        /// <remarks>
        /// Sets the heading to specified value.
        /// HeadingChanged event will report <see cref="MapHeadingChangedStatus"/>.Succeeded,
        /// if the map is set to heads up mode. Otherwise, HeadingChanged event will report
        /// <see cref="MapHeadingChangedStatus"/>.IgnoredHeadsUpModeOff.
        /// </remarks>
        void SetView(MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel, double heading);

        /// <summary>
        /// Sets view to the specified center, zoom level, heading and pitch of the map.
        /// </summary>
        /// <param name="animationKind">Animation kind.</param>
        /// <param name="center">Map center.</param>
        /// <param name="zoomLevel">Zoom level.</param>
        /// <param name="heading">Heading value of the map.</param>
        /// <param name="pitch">Pitch value of the map.</param>
        void SetView(MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel, double heading, double pitch);

        /// <summary>
        /// Sets view bounded by a geographical rectangle.
        /// </summary>
        /// <param name="animationKind">Animation kind.</param>
        /// <param name="boundingRectangle">Geographical rectangle which will be the bounds of the map view.</param>
        void SetView(MapAnimationKind animationKind, LocationRectangle boundingRectangle);

        /// <summary>
        /// Sets view bounded by a geographical rectangle padded by a screen offset.
        /// </summary>
        /// <param name="animationKind">Animation kind.</param>
        /// <param name="boundingRectangle">Geographical rectangle which will be the bounds of the map view.</param>
        /// <param name="desiredMargins">Desired screen offset.</param>
        void SetView(MapAnimationKind animationKind, LocationRectangle boundingRectangle, Thickness desiredMargins);

        /// <summary>
        /// Sets view bounded by a geographical rectangle padded by a screen offset and rotated with a heading angle.
        /// </summary>
        /// <param name="animationKind">Animation kind.</param>
        /// <param name="boundingRectangle">Geographical rectangle which will be the bounds of the map view.</param>
        /// <param name="desiredMargins">Desired screen offset.</param>
        /// <param name="heading">Heading value of the map.</param>
        void SetView(MapAnimationKind animationKind, LocationRectangle boundingRectangle, Thickness desiredMargins, double heading);

        /// <summary>
        /// Lock the map.
        /// </summary>
        void Lock();

        /// <summary>
        /// Unlock the map.
        /// </summary>
        void Unlock();

        /// <summary>
        /// Try to lock the map.
        /// </summary>
        /// <returns>True if we can lock else false.</returns>
        bool TryLock();
    }
}
