using System.Runtime.InteropServices.WindowsRuntime;
using System.Device.Location;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Provides access to the location of the place.
    /// </summary>
    public class ManagedPlaceLocation
    {
        private readonly Nokia.CALTATO.PlaceLocation placeLocation;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceLocation"/> class.
        /// </summary>
        public ManagedPlaceLocation()
        {
            this.placeLocation = new Nokia.CALTATO.PlaceLocation();
        }

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceLocation"/> class by wrapping an <see cref="Nokia.NMAA.PlaceLocation"/> instance.
        /// </summary>
        /// <param name="placeLocation"><see cref="Nokia.NMAA.PlaceLocation"/> instance.</param>
        internal ManagedPlaceLocation(Nokia.CALTATO.PlaceLocation placeLocation)
        {
            this.placeLocation = placeLocation;
        }

        /// <summary>
        /// Gets the address associated with this location.
        /// </summary>
        public ManagedAddress Address
        {
            get { return new ManagedAddress(this.placeLocation.Address); }
        }

        /// <summary>
        /// Gets a LocationRectangle specifying the bounding box of the geographic coordinates.
        /// </summary>
        public LocationRectangle BoundingBox
        {
            // Converted to the platform LocationRectangle on every read; a null native box throws
            // rather than returning null.
            get { return this.placeLocation.BoundingBox.ToDeviceLocationRectangle(); }
        }

        /// <summary>
        /// Gets the geographic coordinates.
        /// </summary>
        public GeoCoordinate GeoCoordinate
        {
            // Converted to the System.Device.Location type on every read.
            get { return this.placeLocation.GeoCoordinate.ToDeviceGeoCoordinate(); }
        }

        public string Id
        {
            get { return this.placeLocation.Id; }
        }

        public string Label
        {
            get { return this.placeLocation.Label; }
        }
    }
}
