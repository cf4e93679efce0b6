/*
 * Result data for a media page request. The base class receives the raw arguments, and
 * MediaCollectionPage wraps the page in a new object on each read.
 */
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedMediaCollectionPageEventArgs : ManagedPlaceRequestEventArgs
    {
        private readonly MediaCollectionPageEventArgs args;
        internal ManagedMediaCollectionPageEventArgs(MediaCollectionPageEventArgs args)
            : base(args)
        {
            this.args = args;
        }

        public ManagedMediaCollectionPage MediaCollectionPage 
        {
            get { return new ManagedMediaCollectionPage(args.MediaCollectionPage); }
        }
    }
}
