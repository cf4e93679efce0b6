namespace CydeNo.OneWorld.Venue.Dto
{
    using System.Device.Location;
    using Microsoft.Phone.Maps.Controls;
    using CydeNo.OneWorld.Venue.ViewModels;

    /// <summary>
    /// Provides interface for venue / floor space details.
    /// </summary>
    public interface ISpace
    {
        /// <summary>
        /// Gets the unique identifier for this instance.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the Url that provides the link to the asset that may be used as a suitable marker icon
        /// on the map.
        /// </summary>
        string IconUrl { get; }

        /// <summary>
        /// Gets or sets associated <see cref="Floor"/> object.
        /// </summary>
        Floor Floor { get; set; }

        /// <summary>
        /// Gets the geographical center of this instance.
        /// </summary>
        GeoCoordinate Center { get; }

        /// <summary>
        /// Gets bounding box describing the geographical area of this instance.
        /// </summary>
        LocationRectangle BoundingBox { get; }

        /// <summary>
        /// Converts this <see cref="ISpace"/> object to <see cref="VenueObject"/>
        /// </summary>
        /// <param name="buildingId">The building id where the floor resides.</param>
        /// <param name="buildingBoundingBox">The Bounding box of the building where the floor resides.</param>
        /// <returns>new <see cref="VenueObject"/> instance on success or null on failure.</returns>
        VenueObject ToVenueObject(string buildingId, LocationRectangle buildingBoundingBox);
    }
}
