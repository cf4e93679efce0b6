using System.Collections.Generic;
using System.Device.Location;
using System.Runtime.Serialization;

namespace CydeNo.UIComponents.Routes
{
    /// <summary>
    /// Represents the data for constructing a route.
    /// </summary>
    [DataContract]
    public class RouteOptions
    {
        /// <summary>
        /// Both flags default to true, so they stay visible when the query string leaves them out
        /// or gives a value that is not a bool.
        /// </summary>
        private bool transportToggleVisibility = true;
        private bool showRefreshButton = true;

        /// <summary>
        /// Gets or sets transport mode toggle visibility status
        /// </summary>
        [DataMember(Name = "toggleVisibility")]
        public bool TransportToggleVisibility 
        {
            get { return transportToggleVisibility; }
            set { transportToggleVisibility = value; }
        }

        /// <summary>
        /// Gets or sets refresh button visibility status
        /// </summary>
        [DataMember(Name = "showRefreshButton")]
        public bool ShowRefreshButton
        {
            get { return showRefreshButton; }
            set { showRefreshButton = value; }
        }

        /// <summary>
        /// Gets or sets the transport mode.
        /// </summary>
        [DataMember(Name = "mode")]
        public RouteEngines.RouteProvider.TransportMode Mode { get; set; }

        /// <summary>
        /// Gets or sets smart routing is used or not.
        /// </summary>
        [DataMember(Name = "smartrouting")]
        public bool IsSmartRoutingUsed { get; set; }

        /// <summary>
        /// Gets or sets the start position.
        /// </summary>
        [DataMember(Name = "startPosition")]
        public GeoCoordinate StartPosition { get; set; }

        /// <summary>
        /// Creates a RouteOptions from a query string.
        /// </summary>
        /// <param name="qs">A dictionary containing the query string values.</param>
        public static RouteOptions FromQueryString(Dictionary<string, string> qs)
        {
            // With no "mode", or "smart", null is returned so the caller routes with smart routing
            // instead of fixed options.
            if (!qs.ContainsKey("mode") || qs["mode"] == "smart")
            {
                return null;
            }

            RouteOptions ro = new RouteOptions();
            if (qs.ContainsKey("origin.latlon"))
            {
                // "origin.latlon" is optional; without it StartPosition stays null.
                ro.StartPosition = new GeoCoordinate().ParseFrom(qs["origin.latlon"]);
            }

            if (qs.ContainsKey("mode"))
            {
                switch (qs["mode"])
                {
                    case "car":
                        ro.Mode = RouteEngines.RouteProvider.TransportMode.Car;
                        break;
                    case "pedestrian":
                        ro.Mode = RouteEngines.RouteProvider.TransportMode.Walk;
                        break;
                    // Any mode other than "car" or "pedestrian" becomes public transport,
                    // including values not recognized here.
                    default:
                        ro.Mode = RouteEngines.RouteProvider.TransportMode.Pt;
                        break;
                }
            }

            bool transportToggleVisibility;
            if (qs.ContainsKey("showTransportOptions"))
            {
                // A value that is not a valid bool is ignored and the default true is kept.
                if (bool.TryParse(qs["showTransportOptions"], out transportToggleVisibility))
                {
                    ro.TransportToggleVisibility = transportToggleVisibility;
                }
            }

            bool showRefreshButton;
            if (qs.ContainsKey("showRefresh") && bool.TryParse(qs["showRefresh"], out showRefreshButton))
            {
                ro.ShowRefreshButton = showRefreshButton;
            }

            return ro;
        }

    }
}
