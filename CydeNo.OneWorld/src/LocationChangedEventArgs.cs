using System;
using System.Device.Location;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Carries geocoordinate infor to the event publisher
    /// </summary>
    public class LocationChangedEventArgs : EventArgs
    {
        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationChangedEventArgs" /> class.
        /// </summary>
        /// <param name="location">The location.</param>
        public LocationChangedEventArgs(GeoCoordinate location)
        {
            // The coordinate is stored as given, including null or unknown coordinates.
            this.location = location;
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>The location.</value>
        public GeoCoordinate Location
        {
            get
            {
                return this.location;
            }
        }

        #endregion Properties 

        #region Fields (1) 

        /// <summary>
        /// Readonly, so the location cannot change after the event is raised.
        /// </summary>
        private readonly GeoCoordinate location;

        #endregion Fields 

    }
}
