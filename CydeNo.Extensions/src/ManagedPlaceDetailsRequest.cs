using System;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Request class for PlacesAPI place details. 
    /// </summary>
    public class ManagedPlaceDetailsRequest : ManagedPlacesRequest
    {
        private readonly Nokia.CALTATO.PlaceDetailsRequest placeDetailsRequest;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceDetailsRequest"/> class.
        /// </summary>
        public ManagedPlaceDetailsRequest()
            : this(new Nokia.CALTATO.PlaceDetailsRequest())
        {
        }

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceDetailsRequest"/> class by wrapping an <see cref="Nokia.NMAA.PlaceDetailsRequest"/> instance.
        /// </summary>
        /// <param name="placeDetailsRequest"><see cref="Nokia.NMAA.PlaceDetailsRequest"/> instance.</param>
        internal ManagedPlaceDetailsRequest(Nokia.CALTATO.PlaceDetailsRequest placeDetailsRequest)
            : base(placeDetailsRequest)
        {
            this.placeDetailsRequest = placeDetailsRequest;
            // Subscribing in the constructor means the native event is forwarded for as long as
            // the native request lives; it is never unsubscribed here.
            this.placeDetailsRequest.ResultReady += OnResultReady;
        }

        /// <summary>
        /// Raised when the request is complete and a response has been received.
        /// </summary>
        public new event EventHandler<ManagedPlaceDetailsEventArgs> ResultReady = delegate { };

        /// <summary>
        /// Gets the dimensions of images contained in the review.
        /// </summary>
        public ManagedImageDimensions ImageDimensions
        {
            get { return new ManagedImageDimensions(placeDetailsRequest.ImageDimensions); }
        }

        /// <summary>
        /// Raises the ResultReady event.
        /// </summary>
        /// <param name="sender">The request object.</param>
        /// <param name="args">The data for the event.</param>
        protected void OnResultReady(Nokia.CALTATO.PlaceDetailsRequest sender, Nokia.CALTATO.PlaceDetailsEventArgs args)
        {
            // Replaces the native sender with this wrapper so handlers see the managed request.
            ResultReady(this, new ManagedPlaceDetailsEventArgs(args));
        }
    }
}
