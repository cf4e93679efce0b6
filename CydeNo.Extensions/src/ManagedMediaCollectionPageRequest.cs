/*
 * Request for one page of media. It subscribes to the library request's ResultReady and re-raises
 * it with this wrapper as sender and managed event data.
 */
using System;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedMediaCollectionPageRequest : ManagedPlacesRequest
    {
        public ManagedMediaCollectionPageRequest()
            :this(new MediaCollectionPageRequest())
        {}

        internal ManagedMediaCollectionPageRequest(IMediaCollectionPageRequest pageRequest)
            :base(pageRequest)
        {
            pageRequest.ResultReady += OnResultReady;   
        }

        /// <summary>
        /// The empty initial handler lets OnResultReady raise the event when no one has subscribed.
        /// </summary>
        public event EventHandler<ManagedMediaCollectionPageEventArgs> ResultReady = (sender, e) => { };

        protected void OnResultReady(MediaCollectionPageRequest sender, MediaCollectionPageEventArgs args)
        {
            ResultReady(this, new ManagedMediaCollectionPageEventArgs(args));
        }
    }
}
