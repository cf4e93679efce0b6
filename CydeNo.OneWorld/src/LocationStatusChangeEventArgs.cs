using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Carries current location status to the event publisher
    /// </summary>
    public class LocationStatusChangeEventArgs : EventArgs
    {
        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationStatusChangeEventArgs" /> class.
        /// </summary>
        /// <param name="status">The status.</param>
        public LocationStatusChangeEventArgs(LocationStatus status)
        {
            // The status is fixed at construction and exposed read-only to handlers.
            this.status = status;
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public LocationStatus Status
        {
            get
            {
                return this.status;
            }
        }

        #endregion Properties 

        #region Fields (1) 

        /// <summary>
        /// Readonly, so handlers all see the same status.
        /// </summary>
        private readonly LocationStatus status;

        #endregion Fields 

    }
}
