/*
 * Turns an "explore-maps" request with action "show" and noun "place" into a relative "/Map" page
 * URI that always requests a pin. map.zoom and title are renamed for the map page, latlon keeps
 * its name, and missing keys are left out.
 */
using System;
using System.Collections.Generic;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    public class V20ShowPinProtocolHandler : IActionNounUriHandler
    {
        private const string ZoomKey = "map.zoom";
        private const string TitleKey = "title";
        private const string LocationKey = "latlon";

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
                return "show";
            }
        }

        public string Noun
        {
            get
            {
                return "place";
            }
        }

        /// <summary>
        /// Unlike the directions and place-details handlers, this property is not virtual, so a
        /// subclass cannot report another minor version.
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
            var parameters = new Dictionary<string, string>();

            if (queryParams.ContainsKey(ZoomKey))
            {
                parameters.Add("zoom", queryParams[ZoomKey]);
            }

            if (queryParams.ContainsKey(LocationKey))
            {
                parameters.Add(LocationKey, queryParams[LocationKey]);
            }

            if (queryParams.ContainsKey(TitleKey))
            {
                parameters.Add("placeTitle", queryParams[TitleKey]);
            }
            // showPin is added even when no latlon was given. bool.ToString produces "True".
            parameters.Add("showPin", true.ToString());

            return Helper.FormatQueryString(new Uri("/Map", UriKind.Relative), parameters);
        }
    }
}
