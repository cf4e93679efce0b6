using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using HERE.Common;
using CydeNo.OneWorld;
using CydeNo.Services;

// ReSharper disable CheckNamespace

namespace CydeNo.Navigation.Mapper.Protocol
// ReSharper restore CheckNamespace
{
    class V10ProtocolProcessor : ProtocolProcessorBase
    {
        private const string MapProtocolScheme = "explore-maps";
        private const string DirectionsProtocolScheme = "directions";
        private const string PlacesProtocolScheme = "places";
        private const string WalkGuidanceProtocolScheme = "guidance-walk";

        /// <summary>
        /// Returns the major version of this processor
        /// </summary>
        public override int MajorVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Handles URIs that are to be processed by the V10 URI processor
        /// </summary>
        /// <param name="uri">URI to handle</param>
        /// <param name="version">Extract version from URI</param>
        public override Uri Handle(Uri uri, ProtocolVersion? version)
        {
            if (uri != null)
            {
                Dictionary<string, string> queryParams = uri.ParseQueryString();

                if (uri.Scheme.Equals(MapProtocolScheme, StringComparison.InvariantCultureIgnoreCase))
                {
                    return HandleMapUri(uri.AbsolutePath, queryParams);
                }

                if (uri.Scheme.Equals(DirectionsProtocolScheme, StringComparison.InvariantCultureIgnoreCase))
                {
                    return this.HandleDirectionsUri(queryParams);
                }
                
                if (uri.Scheme.Equals(PlacesProtocolScheme, StringComparison.InvariantCultureIgnoreCase))
                {
                    return HandlePlacesUri(uri.AbsolutePath, queryParams);
                }

                if (uri.Scheme.Equals(WalkGuidanceProtocolScheme, StringComparison.InvariantCultureIgnoreCase))
                {
                    return HandleWalkGuidanceUri(uri.AbsolutePath, queryParams);
                }
            }

            return null;
        }

        // Handles URIs that map to the MapPage
        private Uri HandleMapUri(string action, Dictionary<string, string> queryParams)
        {
            if (!string.IsNullOrEmpty(action) &&
                queryParams != null)
            {
                action = action.Trim('/');
                if (string.IsNullOrEmpty(action))
                {
                    return Helper.FormatQueryString(new Uri("/Map", UriKind.Relative), queryParams);
                }
                
                if (action.Equals("search", StringComparison.InvariantCultureIgnoreCase))
                {
                    return Helper.FormatQueryString(new Uri("/Search", UriKind.Relative), queryParams);
                }

                if (action.Equals("nearby", StringComparison.InvariantCultureIgnoreCase))
                {
                    return Helper.FormatQueryString(new Uri("/Nearby", UriKind.Relative), queryParams);
                }

                // ReSharper disable LocalizableElement
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Unsupported map action: {0}", action));
                // ReSharper restore LocalizableElement
            }

            return null;
        }

        private Uri HandlePlacesUri(string action, Dictionary<string, string> queryParams)
        {
            if (!string.IsNullOrEmpty(action) &&
                queryParams != null)
            {
                action = action.Trim('/');
                if (string.IsNullOrEmpty(action))
                {
                    // Sign the links
                    if (queryParams.ContainsKey("placeHref"))
                    {
                        string placeHref = queryParams["placeHref"];
                        if (!string.IsNullOrEmpty(placeHref))
                        {
                            // Add the app id and token to a Uri of the places service
                            queryParams.AddOrUpdate("placeHref", SignPlacesHref(placeHref));
                        }
                    }

                    return Helper.FormatQueryString(new Uri("/PlaceDetails", UriKind.Relative), queryParams);
                }

                // ReSharper disable LocalizableElement
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Unsupported places action: {0}", action));
                // ReSharper restore LocalizableElement
            }

            return null;
        }

        /// <summary>
        /// Handles Uri actions for showing walk guidance and replaces query parameters
        /// according to the protocol scheme.
        /// </summary>
        /// <param name="action">The action of the uri.</param>
        /// <param name="queryParams">The incoming query parameters.</param>
        /// <returns>
        /// A Uri with corresponding parameters.
        /// </returns>
        private Uri HandleWalkGuidanceUri(string action, Dictionary<string, string> queryParams)
        {
            if (!string.IsNullOrEmpty(action) && queryParams != null)
            {
                action = action.Trim('/');
                if (string.IsNullOrEmpty(action))
                {
                    return Helper.FormatQueryString(new Uri("/WalkGuidance", UriKind.Relative), queryParams);
                }
                
                // ReSharper disable LocalizableElement
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Unsupported walk guidance action: {0}", action));
                // ReSharper restore LocalizableElement
            }

            return null;
        }

        /// <summary>
        /// Handles Uri actions for directions and replaces query parameters
        /// according to the protocol scheme.
        /// </summary>
        /// <param name="queryParams">The incoming query parameters.</param>
        /// <returns>
        /// A Uri with corresponding parameters.
        /// </returns>
        private Uri HandleDirectionsUri(Dictionary<string, string> queryParams)
        {
            return Helper.FormatQueryString(new Uri("/Directions", UriKind.Relative), queryParams);
        }

        private string SignPlacesHref(string href)
        {
            var uri = new Uri(href, UriKind.Absolute);
            Uri placesServer;
            // The app credentials go only to the places service's own scheme, host and port.
            if (!Uri.TryCreate(Application.Current.Resources.GetServer("PlacesServiceURL"), UriKind.Absolute, out placesServer)
                || Uri.Compare(uri, placesServer, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return href;
            }

            var queryParams = uri.ParseQueryString();
            queryParams.AddOrUpdate("app_id", Application.Current.Resources.GetResource("AppID", "0"));
            queryParams.AddOrUpdate("app_code", Application.Current.Resources.GetResource("AppToken", "0"));

            var queryIndex = uri.OriginalString.IndexOf('?');
            var baseUri = queryIndex >= 0 ? uri.OriginalString.Remove(queryIndex) : uri.OriginalString;

            return
                Helper.FormatQueryString(new Uri(baseUri, UriKind.Absolute), queryParams)
                      .OriginalString;
        }
    }
}
