namespace CydeNo.OneWorld
{
    using System;

    /// <summary>
    /// Decribes interface for map object.
    /// </summary>
    public interface IMapObject : IEquatable<IMapObject>
    {
        /// <summary>
        /// Occurs when a map object is tapped.
        /// </summary>
        event EventHandler<MapHandledEventArgs> Tap;

        /// <summary>
        /// Occurs when visibility of map object has changed.
        /// </summary>
        event EventHandler<bool> IsVisibleChanged;

        /// <summary>
        /// Gets or sets value associated with <see cref="ZIndex"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="ZIndexProperty"/>.
        /// </para>
        /// </summary>
        int ZIndex { get; set; }

        /// <summary>
        /// Gets or sets value associated with <see cref="IsVisible"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="VisibilityProperty"/>.
        /// </para>
        /// </summary>
        bool IsVisible { get; set; }
    }
}
