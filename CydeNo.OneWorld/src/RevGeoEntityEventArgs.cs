using System;
using System.Device.Location;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Carries reverse geocoding information to the event publisher
    /// </summary>
    public class RevGeoEntityEventArgs : EventArgs
    {
        #region Constructors (3) 

        /// <summary>
        /// Only library code can build these; handlers match a result to its request through
        /// RequestId.
        /// </summary>
        internal RevGeoEntityEventArgs(Guid requestId, GeoCoordinate startLocation)
        {
            RequestId = requestId;
            StartLocation = startLocation;
        }

        /// <summary>
        /// Failure form: Error is set and RevGeoEntity stays null.
        /// </summary>
        internal RevGeoEntityEventArgs(Guid requestId, GeoCoordinate startLocation, Exception error) : this(requestId, startLocation)
        {
            Error = error;
        }

        /// <summary>
        /// Success form: RevGeoEntity is set and Error stays null.
        /// </summary>
        internal RevGeoEntityEventArgs(Guid requestId, GeoCoordinate startLocation, RevGeoEntity entity) : this(requestId, startLocation)
        {
            this.RevGeoEntity = entity;
        }

        #endregion Constructors 

        #region Properties (4) 

        /// <summary>
        /// Gets or sets the reverse geocoding request id.
        /// </summary>
        /// <value>The request id.</value>
        public Guid RequestId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the error that caused the reverse geocoding request to fail.
        /// </summary>
        /// <value>The exception instance that explains the reason why the request failed.</value>
        public Exception Error
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the start location of the request.
        /// </summary>
        /// <value>The start location.</value>
        public GeoCoordinate StartLocation
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the reverse geocoding result.
        /// </summary>
        /// <value>The result from the reverse geocoding request.</value>
        public RevGeoEntity RevGeoEntity
        {
            get;
            private set;
        }

        #endregion Properties 
    }
}
