namespace CydeNo.OneWorld
{
    using System;
    using System.Device.Location;

    /// <summary>
    /// Provides interface for map marker.
    /// </summary>
    public interface IMarker : IMapObject, IEquatable<IMarker>
    {
        /// <summary>
        /// Occurs when location changes.
        /// </summary>
        event EventHandler<LocationChangedEventArgs> LocationChanged;

        /// <summary>
        /// Occurs when marker image changes.
        /// </summary>
        event EventHandler MarkerImageChanged;

        /// <summary>
        /// Occurs when render transform origin changes.
        /// </summary>
        event EventHandler RenderTransformOriginChanged;

        /// <summary>
        /// Occurs when image data changes.
        /// </summary>
        event EventHandler ImageDataChanged;

        /// <summary>
        /// Occurs when title changed.
        /// </summary>
        event EventHandler TitleChanged;

        /// <summary>
        /// Occurs when <c>TiltedDownMarkerImage</c> property changes.
        /// </summary>
        event EventHandler TiltedDownMarkerImageChanged;

        /// <summary>
        /// Occurs when <c>TiltedUpMarkerImage</c> property changes.
        /// </summary>
        event EventHandler TiltedUpMarkerImageChanged;

        /// <summary>
        /// Occurs when <c>TiltedUpFarMarkerImage</c> property changes.
        /// </summary>
        event EventHandler TiltedUpFarMarkerImageChanged;

        /// <summary>
        /// Gets or sets value associated with <see cref="Location"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="LocationProperty"/>.
        /// </para>
        /// </summary>
        GeoCoordinate Location { get; set; }

        /// <summary>
        /// Gets or sets value associated with <see cref="MarkerImage"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="MarkerImageProperty"/>.
        /// </para>
        /// </summary>
        MarkerImage MarkerImage { get; set; }

        /// <summary>
        /// Gets or sets value associated with <see cref="Title"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="TitleProperty"/>.
        /// </para>
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets <see cref="LiveSightImages"/> associated with <see cref="LiveSightImagesProperty"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="LiveSightImagesProperty"/>.
        /// </para>
        /// </summary>
        LiveSightImages LiveSightImages { get; }
    }
}
