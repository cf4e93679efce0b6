using System.Device.Location;
using CydeNo.Extensions;

namespace CydeNo.UIComponents.Routes
{
    /// <summary>
    /// Holds the maneuver the user is at together with its neighbours and the destination, for
    /// turn-by-turn display.
    /// </summary>
    public class UIManeuver
    {
        //Actual maneuver the user is at
        public ManagedManeuver CurrentManeuver { get; set; }

        //Next maneuver wrt current
        public ManagedManeuver NextManeuver { get; set; }

        //Prev maneuver wrt current
        public ManagedManeuver PreviousManeuver { get; set; }

        public string DestinationAddress { get; set;}

        public GeoCoordinate DestinationCoordinates { get; set; }

        internal ManagedRoute Route { get; set; }
    }
}
