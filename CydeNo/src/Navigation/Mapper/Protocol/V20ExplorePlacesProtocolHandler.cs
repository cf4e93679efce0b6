/*
 * Turns an explore-maps "explore places" protocol request into a relative link to the Nearby page.
 * Handle asks the virtual HandleParams for the page query, then lets Helper.FormatQueryString
 * append it to "/Nearby". The 2.2 handler reuses the 2.0 parameters and may add an AR start flag.
 * The two versions share one mapping and differ only in MinorVersion and the mode key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CydeNo.OneWorld;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    public class V20ExplorePlacesProtocolHandler : IActionNounUriHandler
    {
        private const string LocationKey = "latlon";
        private const string CategoryKey = "category";
        
        public string Scheme
        {            
            get
            {
                return "explore-maps";
            }
        }

        public string Action
        {           
            get
            {
                return "explore";
            }
        }

        public string Noun
        {            
            get
            {
                return "places";
            }
        }

        /// <summary>
        /// Virtual so the 2.2 subclass can report its own number while inheriting Scheme, Action
        /// and Noun unchanged.
        /// </summary>
        public virtual int MinorVersion
        {
            get
            {
                return 0;
            }
        }

        public Uri Handle(Dictionary<string, string> queryParams)
        {
            var parameters = HandleParams(queryParams);          
            return Helper.FormatQueryString(new Uri("/Nearby", UriKind.Relative), parameters);
        }

        /// <summary>
        /// Builds a new dictionary, so the caller's queryParams is not changed. A key missing from
        /// the request is left out, but zoom is added in every case. For example, latlon=52.5,13.4
        /// and category=eat give latlon, categoryId=eat and zoom.
        /// </summary>
        protected virtual Dictionary<string, string> HandleParams(Dictionary<string, string> queryParams)
        {
            var parameters = new Dictionary<string, string>();
            if (queryParams.ContainsKey(LocationKey))
            {
                parameters.Add(LocationKey, queryParams[LocationKey]);
            }
            if (queryParams.ContainsKey(CategoryKey))
            {
                // The protocol key "category" is renamed to the page key "categoryId". The
                // location is passed through unchanged.
                parameters.Add("categoryId", queryParams[CategoryKey]);
            }

            // The zoom is always set to the default map zoom; the link cannot supply one.
            parameters.Add("zoom", OneWorld.Map.DefaultZoom.ToString(CultureInfo.InvariantCulture));
            
            return parameters;
        }
    }

    public class V22ExplorePlacesProtocolHandler : V20ExplorePlacesProtocolHandler
    {
        private const string ModeKey = "mode";
        private const string ArModeValue = "ar";

        public override int MinorVersion
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Starts from the 2.0 parameters, so latlon, categoryId and zoom keep their meaning; the
        /// mode key itself is not copied to the page query.
        /// </summary>
        protected override Dictionary<string, string> HandleParams(Dictionary<string, string> queryParams)
        {
            var parameters = base.HandleParams(queryParams);
         
            // If the request has no mode key, the result is the same as in version 2.0.
            if (queryParams.ContainsKey(ModeKey))
            {
                var queryValue = queryParams[ModeKey];

                // Only the exact, case-sensitive value "ar" starts the AR view; any other mode is
                // ignored.
                if (!string.IsNullOrEmpty(queryValue) && queryValue.Equals(ArModeValue))
                {
                    parameters.AddOrUpdate("startAr", "true");
                }          
            }
            
            return parameters;
        }
    }
}
