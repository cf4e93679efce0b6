/*
 * Turns a "directions" request with action "route" and noun "destination" into a relative
 * "/Directions" page URI. Handle builds the page query through HandleParams, which subclasses may
 * override, then formats that query onto the page URI.
 */
using System;
using System.Collections.Generic;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    public class V20DirectionsProtocolHandler : IActionNounUriHandler
    {
        private const string LocationKey = "latlon";
        private const string OriginLocationKey = "origin.latlon";
        private const string ModeKey = "mode";

        public string Scheme
        {
            get
            {
                return "directions";
            }
        }

        public string Action
        {
            get
            {
                return "route";
            }
        }

        public string Noun
        {
            get
            {
                return "destination";
            }
        }

        /// <summary>
        /// This is virtual so a derived handler can report a higher minor version, which
        /// ProtocolProcessorBase.GetVersion picks up.
        /// </summary>
        public virtual int MinorVersion
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Keys other than latlon, origin.latlon and mode are dropped. An absent key leaves its
        /// parameter out, so an empty query yields an empty dictionary.
        /// </summary>
        protected virtual Dictionary<string, string> HandleParams(Dictionary<string, string> queryParams)
        {
            var parameters = new Dictionary<string, string>();

            if (queryParams.ContainsKey(LocationKey))
            {
                // The bare latlon is renamed for the page, so latlon=52.5,13.4 gives
                // destination.latlon=52.5,13.4. origin.latlon and mode keep their names.
                parameters.Add("destination.latlon", queryParams[LocationKey]);
            }

            if (queryParams.ContainsKey(OriginLocationKey))
            {
                parameters.Add(OriginLocationKey, queryParams[OriginLocationKey]);
            }

            if (queryParams.ContainsKey(ModeKey))
            {
                parameters.Add(ModeKey, queryParams[ModeKey]);
            }

            return parameters;
        }

        public Uri Handle(Dictionary<string, string> queryParams)
        {
            var parameters = HandleParams(queryParams);
            return Helper.FormatQueryString(new Uri("/Directions", UriKind.Relative), parameters);
        }
    }
}
