// --------------------------------------------------------------------------
// <summary>
// Holds data associated with showing the PT actions on the map
// </summary>
// --------------------------------------------------------------------------

namespace CydeNo.UIComponents.Routes
{
    using System;
    using System.Device.Location;
    using System.Globalization;
    using System.Runtime.Serialization;
    using Helper;
    using RouteEngines.NMAA;
    using CydeNo.Extensions;
    using CydeNo.i18n;
    using CydeNo.OneWorld;

    /// <summary>
    /// PTManeuverData
    /// </summary>
    [InfoBubbleType(typeof(PlaceBubble))]
    [DataContract(Name = "TransitMarkerData")]
    internal class TransitMarkerData : RouteFlagData
    {
        /// <summary>
        /// Template used for the PT Station Marker
        /// </summary>
        private const string PTManeuverFlagTypeTemplate = "/CydeNo;component/Images/Routing/maneuver_flag_{0}.png";

        /// <summary>
        /// Transit flags draw above station markers, which use TransitStationZIndex.
        /// </summary>
        private const int TransitFlagZIndex = 2;
        private const int TransitStationZIndex = 0;

        /// <summary>
        /// Backing field only; assign through IconType so ZIndex and the flag image are recomputed
        /// with it.
        /// </summary>
        private MarkerType iconType;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransitMarkerData" /> class.
        /// </summary>
        /// <param name="maneuver">The current maneuver</param>
        /// <param name="nextManeuver">The next maneuver</param>
        /// <param name="previousManeuver">The previous maneuver</param>
        /// <param name="settings">The settings to use</param>
        public TransitMarkerData(ManagedManeuver maneuver, ManagedManeuver nextManeuver, ManagedManeuver previousManeuver, EnablerSettings settings)
            : base(settings)
        {
            // The base constructor has already run with the settings, so the text and icon derived
            // here can rely on them.
            this.AssignManeuvers(maneuver, nextManeuver, previousManeuver);
        }

        public ManagedManeuver PreviousManeuver { get; set; }

        /// <summary>
        /// Gets or sets the type of the icon.
        /// </summary>
        /// <value>
        /// The type of the icon.
        /// </value>
        public MarkerType IconType
        {
            get { return this.iconType; }
            set
            {
                this.iconType = value;
                // Every assignment, even of the same value, recomputes ZIndex and the flag image.
                this.SetFlagData();
            }
        }

        /// <summary>
        /// Create all the visual data needed for the transit maneuvers, depending on their type of the maneuver
        /// </summary>
        protected override void SetDirectionsInformation()
        {
            // Both the current and the previous maneuver are required; if either is null, no
            // title, description or icon is set here.
            if (this.Maneuver == null || this.PreviousManeuver == null) return;

            // Set first so every branch starts from the road name; MakePtEnd replaces it only when
            // an arrival station is known.
            this.Title = this.Maneuver.RoadName;

            if (this.Maneuver.ActionId == ManagedActionId.PtEnd)
            {
                this.MakePtEnd();
                return;
            }

            if (this.PreviousManeuver != null && this.Maneuver.ActionId != this.PreviousManeuver.ActionId)
            {
                this.MakePtStart();
                return;
            }

            if (this.PreviousManeuver.RouteName != this.Maneuver.RouteName && this.Maneuver.ActionId == ManagedActionId.PtEnd)
            {
                this.MakePtTransfer();
                return;
            }

            // Reached only when no branch above returned; the marker becomes a station and gets no
            // flag image of its own.
            this.MakeWaypoint();
        }

        /// <summary>
        /// Makes the waypoint.
        /// </summary>
        private void MakeWaypoint()
        {
            this.IconType = MarkerType.Station;
        }

        /// <summary>
        /// Change the UI properties in the event the maneuver is Public Transport Transfer.
        /// </summary>
        private void MakePtTransfer()
        {
            this.Description = DirectionsHelper.GetManeuverAction(new UIManeuver
            {
                CurrentManeuver = this.Maneuver,
                NextManeuver = this.NextManeuver,
                PreviousManeuver = this.PreviousManeuver
            });

            this.IconType = MarkerType.Transfer;
        }

        /// <summary>
        /// Change the UI properties in the event the maneuver is PublicTransport Start
        /// </summary>
        private void MakePtStart()
        {
            this.IconType = MarkerType.PT;
            this.Description = DirectionsHelper.GetManeuverAction(new UIManeuver
            {
                CurrentManeuver = this.Maneuver,
                NextManeuver = this.NextManeuver,
                PreviousManeuver = this.PreviousManeuver
            });
        }

        /// <summary>
        /// Change the UI properties in the event the maneuver is PublicTransport End
        /// </summary>
        private void MakePtEnd()
        {
            this.IconType = MarkerType.Walk;
            this.Description = this.Maneuver.RoadName;

            // The transit element is looked up from the previous maneuver, not the current one.
            var transitRouteElement = NMAAHelper.GetTransitRouteElement(this.PreviousManeuver);

            // Without a transit element or arrival station, Title stays the road name and Location
            // is left as it was.
            this.Title = transitRouteElement == null || transitRouteElement.ArrivalStation == null ? this.Title : transitRouteElement.ArrivalStation.Name;
            if (transitRouteElement == null || transitRouteElement.ArrivalStation == null) return;

            this.Location = transitRouteElement.ArrivalStation.EgressCoordinates;

            string orientation = DirectionsHelper.GetLocalizedOrientation(Convert.ToInt32(this.Maneuver.StartAngle));
            // The heading line is added only for a non-empty orientation, with a line break only
            // when Description already has text. Example: "Main St" plus orientation "north" gives
            // "Main St", a new line, then the formatted heading.
            this.Description += (String.IsNullOrEmpty(orientation)) ? string.Empty :
                (String.IsNullOrEmpty(this.Description) ? string.Empty : Environment.NewLine) +
                    String.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.DIRECTIONS_MANEUVER_HEAD_TO, orientation);
        }

        /// <summary>
        /// Assign the specified maneuvers to the properties and set the UI elements
        /// </summary>
        /// <param name="currentManeuver">Current maneuver</param>
        /// <param name="nextManeuver">Next maneuver</param>
        /// <param name="previousManeuver">The previous maneuver</param>
        private void AssignManeuvers(ManagedManeuver currentManeuver, ManagedManeuver nextManeuver, ManagedManeuver previousManeuver)
        {
            // All three maneuvers are assigned before SetDirectionsInformation, which reads them.
            this.Maneuver = currentManeuver;
            this.NextManeuver = nextManeuver;
            this.PreviousManeuver = previousManeuver;
            this.SetDirectionsInformation();
        }

        /// <summary>
        /// Sets the z-index and the flag image according to the icon type
        /// </summary>
        private void SetFlagData()
        {
            // Station gets z-index 0; PT, Transfer and Walk get 2.
            this.ZIndex = this.IconType == MarkerType.Station ? TransitStationZIndex : TransitFlagZIndex;
            // Station markers keep whatever MarkerImage they already had.
            if (this.IconType == MarkerType.Station) return;
            // The enum name fills the template, e.g. Walk gives
            // "/CydeNo;component/Images/Routing/maneuver_flag_Walk.png".
            var imageName = string.Format(CultureInfo.InvariantCulture, PTManeuverFlagTypeTemplate, this.IconType);
            var relativeUri = new Uri(imageName, UriKind.Relative);
            this.MarkerImage = CreateRouteIconFlag(relativeUri);
        }

        /// <summary>
        /// Different types of the markers: Station, PT, Transfer, Walk
        /// </summary>
        public enum MarkerType
        {
            /// <summary>
            /// Member names become part of the flag image file names, so renaming a member needs a
            /// matching image.
            /// </summary>
            Station,
            PT,
            Transfer,
            Walk
        }
    }
}
