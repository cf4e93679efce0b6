using System;
using System.Collections.Generic;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    /// <summary>
    /// Interprets explore-maps:show:map URIs and produces Uris to
    /// launch the map view.
    /// </summary>
    public class V20ShowMapProtocolHandler : IActionNounUriHandler
    {
        /// <summary>
        /// Its value is copied unchanged into boundingbox.
        /// </summary>
        private const string ViewPortKey = "viewport";

        /// <summary>
        /// explore-maps
        /// </summary>
        public string Scheme
        {
            get { return "explore-maps"; }
        }

        /// <summary>
        /// show
        /// </summary>
        public string Action
        {
            get { return "show"; }
        }

        /// <summary>
        /// map
        /// </summary>
        public string Noun
        {
            get { return "map"; }
        }

        /// <summary>
        /// Since 4.0.0
        /// </summary>
        public int MinorVersion
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns a Uri for showing the map.
        /// </summary>
        /// <param name="queryParams">The incoming parameters for showing the map.</param>
        /// <returns>
        /// A uri for showing the map.
        /// </returns>
        public Uri Handle(Dictionary<string, string> queryParams)
        {
            var query = queryParams;

            // Only boundingbox survives when a viewport is given. Without one, the caller's
            // dictionary itself is reused and changed.
            if (queryParams.ContainsKey(ViewPortKey))
            {
                query = new Dictionary<string, string>
                {
                    {
                        "boundingbox", queryParams[ViewPortKey]
                    }
                };
            }

            // The pin flag is always set to "False". When there is no viewport and the query
            // already has showPin, Dictionary.Add throws ArgumentException.
            query.Add("showPin", false.ToString());

            return Helper.FormatQueryString(new Uri("/Map", UriKind.Relative), query);
        }
    }
}
