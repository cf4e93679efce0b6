namespace CydeNo.OneWorld
{
    using System;

    /// <summary>
    /// Provides interface for map layer.
    /// </summary>
    public interface ILayer
    {
        /// <summary>
        /// Called when map markers of this layer has changed.
        /// </summary>
        event MapObjectCollectionChangedEventHandler MarkersChanged;

        /// <summary>
        /// Called when the enabled state of a LiveSight layer has been changed.
        /// </summary>
        event EventHandler IsLiveSightEnabledChanged;

        /// <summary>
        /// Called when the IsVisible property gets changed.
        /// </summary>
        event EventHandler IsVisibleChanged;

        /// <summary>
        /// Gets or sets a value indicating whether LiveSight is enabled for the map markers of this layer.
        /// </summary>
        bool IsLiveSightEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the objects in this layer are visible on the map and in LiveSight.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the Z index for the map markers of this layer.
        /// </summary>
        int ZIndex { get; set; }

        /// <summary>
        /// Gets the collection of <see cref="IMapObject"/>.
        /// </summary>
        MapObjectCollection MapObjects { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the objects in this layer are hit test visible on the map and in Live Sight.
        /// </summary>
        bool IsHitTestVisible { get; set; }
    }
}
