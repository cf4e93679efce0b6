using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Event argument belonging to the PlaceDetails.ResultReady event.
    /// </summary>
    public class ManagedPlaceDetailsEventArgs : ManagedPlaceRequestEventArgs
    {
        /// <summary>
        /// Kept separately from the base so PlaceDetails can reach the derived native type.
        /// </summary>
        private readonly Nokia.CALTATO.PlaceDetailsEventArgs args;

        internal ManagedPlaceDetailsEventArgs(Nokia.CALTATO.PlaceDetailsEventArgs args)
            :base(args)
        {
            this.args = args;
        }

        /// <summary>
        /// Gets the place details received in the response.
        /// </summary>
        public ManagedPlaceDetails PlaceDetails
        {
            // Wraps the native details anew on each read.
            get { return new ManagedPlaceDetails(args.PlaceDetails); }
        }
    }
}
