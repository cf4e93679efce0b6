using System;
using System.Device.Location;
using System.Globalization;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities.Ads;
using CydeNo.Services.Tracking;

namespace CydeNo.Services.Requests.Ads
{
    /// <summary>
    /// Communication request for Teaser
    /// Design pattern : control-leash
    /// </summary>
    internal class TeaserRequest : AdsCommunicationRequest<TeaserResponse>
    {
        /// <summary>
        /// The maximum ads
        /// </summary>
        private const int MaxAds = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="TeaserRequest"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public TeaserRequest(AdContext context)
            : this(context, SettingsService.Current)
        {
        }

        public TeaserRequest(AdContext context, SettingsService settingsService)
            : base(settingsService) 
        {
            // Add rather than AddOrUpdate: these keys must not already exist in the base query.
            if (!string.IsNullOrEmpty(context.Query))
            {
                RequestQuery.Add("qs", context.Query);
            }

            if (!string.IsNullOrEmpty(context.PlaceCategory))
            {
                RequestQuery.Add("hint", context.PlaceCategory);
            }

            if (!string.IsNullOrEmpty(context.UserSelectedCategory))
            {
                RequestQuery.Add("cats", context.UserSelectedCategory);
            }

            // set user action i.e text search box or explore button
            RequestQuery.AddOrUpdate("unit", GetSearchTypeString(context.SearchType));

            // lookup position
            RequestQuery.Add("adtype", "anylisting");
            // Always asks for one ad.
            RequestQuery.Add("maxads", MaxAds.ToString(CultureInfo.InvariantCulture));

            if (context.Position != null && !context.Position.IsUnknown)
            {
                RequestQuery.AddOrUpdate("rtype", "point");
                RequestQuery.Add("lat", context.Position.Latitude.ToString(CultureInfo.InvariantCulture));
                RequestQuery.Add("lon", context.Position.Longitude.ToString(CultureInfo.InvariantCulture));
            }

            // When both position and box are set, rtype ends as "box" and both lat/lon and bbox
            // are sent.
            if (context.BoundingBox != null)
            {
                RequestQuery.AddOrUpdate("rtype", "box");
                // Order is north-west latitude, longitude, then south-east latitude, longitude,
                // invariant culture so decimals use a dot.
                string box = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0},{1},{2},{3}",
                    context.BoundingBox.Northwest.Latitude,
                    context.BoundingBox.Northwest.Longitude,
                    context.BoundingBox.Southeast.Latitude,
                    context.BoundingBox.Southeast.Longitude);
                RequestQuery.Add("bbox", box);
            }

            // Subscribed in the constructor so the session id is saved before any caller's success
            // handlers added later.
            SuccessfulRequest += OnSuccessfulRequest;
        }

        /// <summary>
        /// The get search type string
        /// </summary>
        /// <param name="searchType">
        /// The search type.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string GetSearchTypeString(SearchType searchType)
        {
            if (searchType == SearchType.TextSearch)
            {
                return "search";
            }

            return "explore";
        }

        /// <summary>
        /// Handle successful request to save session id.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnSuccessfulRequest(object sender, EventArgs e)
        {
            // Updating the AdsSessionId for future use
            if (Result != null && Result.Ads != null && Result.Ads != null && !string.IsNullOrEmpty(Result.Ads.Id))
            {
                SessionId = Result.Ads.Id;
            }
        }
    }
}
