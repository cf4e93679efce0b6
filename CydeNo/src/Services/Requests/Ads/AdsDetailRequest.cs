using System;
using CydeNo.Services.Dto.Ads;

namespace CydeNo.Services.Requests.Ads
{
    /// <summary>
    /// Helper class for getting details of a promoted place.
    /// Design pattern : control-leash
    /// </summary>
    internal class AdsDetailRequest : JsonCommunicationRequest<TeaserDetailResponse>
    {
        /// <summary>
        /// The detail url.
        /// </summary>
        private readonly Uri uri;

        /// <summary>
        /// The URI is used as given; no app credentials or device parameters are added.
        /// </summary>
        public AdsDetailRequest(Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Empty for ads request.
        /// </summary>
        public override string Query
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the request URI.
        /// </summary>
        /// <returns>
        /// The <see cref="Uri"/>.
        /// </returns>
        protected override Uri GetRequestUri()
        {
            return uri;
        }
    }
}
