/*
 * Builds the GET address for the ads teaser endpoint. Shared identifiers are read from application
 * resources once per generic instantiation, and the constructor seeds the fixed API parameters.
 * Subclasses then add their own parameters to RequestQuery, and GetRequestUri adds session,
 * device, orientation and network values just before sending. SessionId is stored in the
 * application settings, so an id saved after one response goes out with later requests. Query
 * stays empty because every parameter travels in the URI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using CydeNo.Extensions;
using CydeNo.Services.Entities.Ads;
using CydeNo.Services.Tracking;

namespace CydeNo.Services.Requests.Ads
{
    /// <summary>
    /// Base class for Teaser communication request related to ADS API
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    internal abstract class AdsCommunicationRequest<TResult> : JsonCommunicationRequest<TResult>
    {
        private static readonly Uri AdsUri;
        private static readonly string AdsPubId;
        private static readonly string AdsAppId;
        private static readonly string AppId;
        private static readonly string AppCode;

        /// <summary>
        /// The request query for the request.
        /// </summary>
        private readonly Dictionary<string, string> requestQuery;

        /// <summary>
        /// The settings service.
        /// </summary>
        private readonly SettingsService settingsService;

        /// <summary>
        /// Static constructor for <see cref="AdsCommunicationRequest{TResult}"/>
        /// </summary>
        static AdsCommunicationRequest()
        {
            // Static constructors of a generic type run once for each TResult; a resource that is
            // not a string makes the cast throw, which fails type initialisation.
            AdsUri = new Uri(Helper.GetServer(Application.Current.Resources, "AdsUrl"));
            AdsPubId = (string)Application.Current.Resources["AdsPubId"];
            AdsAppId = (string)Application.Current.Resources["AdsAppId"];
            AppId = (string)Application.Current.Resources["AppID"];
            AppCode = (string)Application.Current.Resources["AppToken"];
        }

        protected AdsCommunicationRequest(SettingsService settingsService)
        {
            this.settingsService = settingsService;

            // initializing common params: API v2.1 names needed for all ads calls
            requestQuery = new Dictionary<string, string>();
            // These five keys are inserted with Add, so a subclass must use AddOrUpdate rather
            // than Add if it wants to change any of them.
            requestQuery.Add("sver", "2.1");
            requestQuery.Add("pub", AdsPubId);
            requestQuery.Add("app", AdsAppId);
            requestQuery.Add("appid", AppId);
            requestQuery.Add("appcode", AppCode);
        }

        /// <summary>
        /// Empty for ads request.
        /// </summary>
        public override string Query
        {
            get
            {
                return string.Empty;
            }
        }

        protected string SessionId
        {
            get { return settingsService.ApplicationSettings.AdsUserId; }
            set
            {
                settingsService.ApplicationSettings.AdsUserId = value;
            }
        }

        protected Dictionary<string, string> RequestQuery
        {
            get
            {
                return requestQuery;
            }
        }

        /// <summary>
        /// Gets the request URI.
        /// </summary>
        /// <returns>
        /// The <see cref="Uri"/>.
        /// </returns>
        protected override Uri GetRequestUri()
        {
            // The original text of AdsUri is joined directly to the endpoint name, so the
            // configured AdsUrl must already end with its path separator.
            var reqUri = new Uri(AdsUri.OriginalString + "getTeaser");

            // The id is sent only once a session id has been stored, so the first request goes out
            // without it.
            if (!string.IsNullOrEmpty(SessionId))
            {
                // AddOrUpdate is used here and below, unlike the Add calls in the constructor,
                // because this method adds these keys each time it builds the address.
                requestQuery.AddOrUpdate("id", SessionId);
            }

            // optional call params
            requestQuery.AddOrUpdate("lang", Helper.GetCurrentBrowserLanguage);
            requestQuery.AddOrUpdate("os", DeviceStatus.DeviceFirmwareVersion);
            requestQuery.AddOrUpdate("vendor", DeviceStatus.DeviceManufacturer);
            requestQuery.AddOrUpdate("model", DeviceStatus.DeviceName);
            requestQuery.AddOrUpdate("cver", App.Version.ToString());

            var frame = Application.Current.GetRootFrame();
            if (null != frame)
            {
                // Every portrait page orientation carries the Portrait flag bit, so any portrait
                // variant maps to "vert" and every other orientation to "hor"; with no root frame
                // the "or" parameter is left out.
                if ((frame.Orientation & PageOrientation.Portrait) == PageOrientation.Portrait)
                {
                    requestQuery.AddOrUpdate("or", "vert");
                }
                else
                {
                    requestQuery.AddOrUpdate("or", "hor");
                }
            }

            if (null != DeviceNetworkInformation.CellularMobileOperator)
            {
                requestQuery.AddOrUpdate("opertxt", DeviceNetworkInformation.CellularMobileOperator);
            }

            int mcc = MapExtensions.GetMcc();
            // Invariant culture keeps the code free of culture-specific formatting.
            requestQuery.AddOrUpdate("smcc", mcc.ToString(CultureInfo.InvariantCulture));

            int mnc = MapExtensions.GetMnc();
            requestQuery.AddOrUpdate("smnc", mnc.ToString(CultureInfo.InvariantCulture));

            // Everything collected so far, including parameters a subclass added in its
            // constructor, is encoded onto the endpoint address here.
            reqUri = reqUri.FormatQueryString(requestQuery);
            return reqUri;
        }
    }
}
