/*
 * Turns an explore-maps "search places" protocol request into a relative link to the Search page.
 * It copies latlon, renames term and adds the default zoom, then appends them with
 * Helper.FormatQueryString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CydeNo.OneWorld;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    public class V20SearchPlacesProtocolHandler : IActionNounUriHandler
    {
        private const string LocationKey = "latlon";
        private const string TermKey = "term";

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
                return "search";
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
        /// Not virtual, unlike the explore handler's MinorVersion, so it cannot be overridden.
        /// </summary>
        public int MinorVersion
        {
            get
            {
                return 0;
            }
        }

        public Uri Handle(Dictionary<string, string> queryParams)
        {
            // Builds a new dictionary, so the caller's queryParams is not changed. With neither
            // latlon nor term, the result still holds the zoom, giving just /Search with zoom.
            var parameters = new Dictionary<string, string>();

            if (queryParams.ContainsKey(LocationKey))
            {
                parameters.Add(LocationKey, queryParams[LocationKey]);
            }

            if (queryParams.ContainsKey(TermKey))
            {
                // The protocol "term" is renamed to the page's "searchterm"; the zoom is always
                // the default zoom.
                parameters.Add("searchterm", queryParams[TermKey]);
            }

            parameters.Add("zoom", OneWorld.Map.DefaultZoom.ToString(CultureInfo.InvariantCulture));

            return Helper.FormatQueryString(new Uri("/Search", UriKind.Relative), parameters);
        }
    }
}
