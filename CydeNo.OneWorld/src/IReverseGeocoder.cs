using System;
using System.Device.Location;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Reverse Geocode request engine implementation.
    /// </summary>
    internal abstract class IReverseGeocoder
    {
        /// <summary>
        /// Fired when a engine produces a result and is available.
        /// </summary>
        public event EventHandler<RevGeoEntityEventArgs> LookupResultReady;

        /// <summary>
        /// Fired when a engine request is canceled.
        /// </summary>
        public event EventHandler<RevGeoEntityEventArgs> LookupRequestCanceled;

        /// <summary>
        /// When overridden in a derived class, issues a reverse geocode request for a given location (coordinates).
        /// </summary>
        /// <param name="location">The geo coordinates to use in reverse geocoding.</param>
        /// <returns>A unique handle that identifies the current request, is used in context with other methods and is available in the result.</returns>
        public abstract Guid GetReverseLookup(GeoCoordinate location);

        /// <summary>
        /// When overridden in a derived class, issues a reverse geocode request for a given location (coordinates) and handle.
        /// </summary>
        /// <param name="handle">A unique handle that identifies the current reverse geocode request.</param>
        /// <param name="location">The geo coordinates to use in reverse geocoding.</param>
        public abstract void GetReverseLookup(Guid handle, GeoCoordinate location);

        /// <summary>
        /// When overridden in a derived class cancels a current request.
        /// </summary>
        /// <param name="handle">The handle of the current request.</param>
        public abstract void CancelReverseLookup(Guid handle);

        /// <summary>
        /// Fires the result ready event.
        /// </summary>
        /// <param name="args">The arguments that are to be transported.</param>
        protected void FireLookupResultReady(RevGeoEntityEventArgs args)
        {
            // The delegate is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            var handler = this.LookupResultReady;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Fires the request canceled event.
        /// </summary>
        /// <param name="args">The arguments that are to be transported.</param>
        protected void FireLookupRequestCanceled(RevGeoEntityEventArgs args)
        {
            // This uses the same local-copy pattern as FireLookupResultReady. The event has no
            // default handler, so the null check is required.
            var handler = this.LookupRequestCanceled;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
