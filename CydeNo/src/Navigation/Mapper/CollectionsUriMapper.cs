using System;
using CydeNo.Navigation.Mapper.Protocol;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// Received Recent URIs and sends them to the needed processes.
    /// </summary>
    public class CollectionsUriMapper : AppUriMapper
    {
        internal const string CollectionsAccessUri = "/CollectionsPage";

        private static readonly Uri Uri = new Uri("/CydeNo;component/UIProcess/CollectionsPage.xaml", UriKind.RelativeOrAbsolute);

        internal override Uri PageUri
        {
            get
            {
                return Uri;
            }
        }

        protected override string AccessUri
        {
            get
            {
                return CollectionsAccessUri;
            }
        }

        /// <summary>
        /// Determines whether this instance can handle the specified URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>
        /// <c>true</c> if this instance can map the specified URI; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanHandle(Uri uri)
        {
            // Restoring applies only when the saved state is a collections message, so Main is not
            // redirected here by state that belongs to another page.
            var isAppStateRestorable = IsAppStateRestorable(uri) && Storage.GetState() is CollectionsNavigationMessage;

            return isAppStateRestorable || base.CanHandle(uri);
        }
       
        public override Uri MapUri(Uri uri)
        {
            if (!CanHandle(uri))
            {
                return uri;
            }

            return PageUri;
        }
    }
}
