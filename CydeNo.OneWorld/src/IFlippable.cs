namespace CydeNo.OneWorld
{
    using System;
    using System.Device.Location;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Provides interface for classes that can be flipped.
    /// </summary>
    public interface IFlippable : IMapObject
    {
        /// <summary>
        /// Occurs when the location of an object has changed.
        /// </summary>
        event EventHandler<LocationChangedEventArgs> LocationChanged;

        /// <summary>
        /// Occurs when the title has changed title has changed.
        /// </summary>
        event EventHandler TitleChanged;

        /// <summary>
        /// Occurs when the IsTiltable property has changed.
        /// </summary>
        event EventHandler IsTiltableChanged;

        /// <summary>
        /// Gets or sets value associated with <see cref="AnchorOffset"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="AnchorOffsetProperty"/>.
        /// </para>
        /// </summary>
        Point AnchorOffset { get; set; }

        /// <summary>
        /// Gets a value indicating whether the Element is open. Read-only.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Gets or sets value associated with <see cref="IsTiltable"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="IsTitledProperty"/>.
        /// </para>
        /// </summary>
        bool IsTiltable { get; set; }

        /// <summary>
        /// Gets or sets value associated with <see cref="Location"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="LocationProperty"/>.
        /// </para>
        /// </summary>
        GeoCoordinate Location { get; set; }

        /// <summary>
        /// Gets or sets value associated with <see cref="Title"/> dependency property.
        /// <para>
        /// Dependency property identifier field: <see cref="TitleProperty"/>.
        /// </para>
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Close the Element.
        /// </summary>
        /// <param name="animate">
        /// Whether to animate the closing.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous closing operation.
        /// </returns>
        Task Close(bool animate);

        /// <summary>
        /// Closes the Element.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous closing operation.
        /// </returns>
        Task Close();

        /// <summary>
        /// Opens the Element.
        /// </summary>
        /// <param name="animate">
        /// Whether to animate the opening.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous opening operation.
        /// </returns>
        Task Open(bool animate);

        /// <summary>
        /// Opens the Element.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous opening operation.
        /// </returns>
        Task Open();
    }
}
