/*
 * Turns a "guidance-walk" request with action "navigate" and noun "destination" into a relative
 * "/WalkGuidance" page URI. latlon and title are copied under destination-prefixed names, and
 * every other query key is dropped.
 */
using System;
using System.Collections.Generic;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    public class V20WalkGuidanceProtocolHandler : IActionNounUriHandler
    {
        private const string LocationKey = "latlon";
        private const string TitleKey = "title";

        public string Scheme
        {
            get
            {
                return "guidance-walk";
            }
        }

        public string Action
        {
            get
            {
                return "navigate";
            }
        }

        public string Noun
        {
            get
            {
                return "destination";
            }
        }

        public int MinorVersion
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Parameters are built inline with no overridable hook, so a subclass cannot change this
        /// mapping.
        /// </summary>
        public Uri Handle(Dictionary<string, string> queryParams)
        {
            var parameters = new Dictionary<string, string>();

            if (queryParams.ContainsKey(LocationKey))
            {
                // This uses the same destination.latlon name as the directions handler, so
                // latlon=1,2 becomes destination.latlon=1,2.
                parameters.Add("destination.latlon", queryParams[LocationKey]);
            }

            if (queryParams.ContainsKey(TitleKey))
            {
                parameters.Add("destination.title", queryParams[TitleKey]);
            }

            return Helper.FormatQueryString(new Uri("/WalkGuidance", UriKind.Relative), parameters);
        }
    }
}
