/*
 * Read-only view over one IManeuver. Library enums are cast to their Managed counterparts,
 * distances to int and coordinates to GeoCoordinate. Every member is virtual and reads the wrapped
 * maneuver on each access, so nothing is cached, and route elements and signposts are wrapped anew
 * on every read. ManagedManeuverAvailableEventArgs creates these from library events, and Maneuver
 * returns the raw object to assembly code.
 */
using System.Collections.Generic;
using Nokia.CALTATO;
using System.Linq;
using System.Device.Location;

namespace CydeNo.Extensions
{
    public class ManagedManeuver
    {
        private readonly IManeuver maneuver;

        /// <summary>
        /// Leaves maneuver null, so every member here would throw NullReferenceException; a
        /// subclass built this way has to override the members it uses.
        /// </summary>
        public ManagedManeuver() { }

        internal ManagedManeuver(IManeuver maneuver)
        {
            this.maneuver = maneuver;
        }

        public virtual ManagedActionId ActionId
        {
            get
            {
                // Casts by numeric value, so a library value with no matching ManagedActionId
                // member still comes through as an unnamed number; the other enum properties work
                // the same way.
                return (ManagedActionId)maneuver.ActionId;
            }
        }

        public virtual int Angle
        {
            get
            {
                return maneuver.Angle;
            }
        }

        public virtual int DistanceFromPreviousManeuver
        {
            get
            {
                return (int)maneuver.DistanceFromPreviousManeuver;
            }
        }

        public virtual int DistanceFromStart
        {
            get
            {
                return (int)maneuver.DistanceFromStart;
            }
        }

        public virtual GeoCoordinate GeoCoordinates
        {
            get
            {
                return maneuver.GeoCoordinates.ToDeviceGeoCoordinate();
            }
        }

        public virtual ManagedIconId IconId
        {
            get
            {
                return (ManagedIconId)maneuver.IconId;
            }
        }

        public virtual int StartAngle
        {
            get
            {
                return maneuver.StartAngle;
            }
        }

        public virtual int EndAngle
        {
            get
            {
                return maneuver.EndAngle;
            }
        }

        public virtual string NextRoadName
        {
            get
            {
                return maneuver.NextRoadName;
            }
        }

        public virtual string NextRouteName
        {
            get
            {
                return maneuver.NextRouteName;
            }
        }

        public virtual string RoadName
        {
            get
            {
                return maneuver.RoadName;
            }
        }

        public virtual IEnumerable<ManagedRouteElement> RouteElements
        {
            get 
            {
                // Deferred projection: each enumeration wraps every library route element in a new
                // ManagedRouteElement.
                return maneuver.RouteElements.Select(x => (new ManagedRouteElement(x)));
            }
        }

        public virtual string RouteName
        {
            get
            {
                return maneuver.RouteName;
            }
        }

        /// <summary>
        /// A new ManagedSignpost is created per read; null for a maneuver without a signpost.
        /// </summary>
        public virtual ManagedSignpost Signpost
        {
            get
            {
                return maneuver.Signpost == null ? null : new ManagedSignpost(maneuver.Signpost);
            }
        }

        public virtual ManagedTrafficDir TrafficDir
        {
            get
            {
                return (ManagedTrafficDir)maneuver.TrafficDir;
            }
        }

        public virtual ManagedTurnId TurnId
        {
            get
            {
                return (ManagedTurnId)maneuver.TurnId;
            }
        }

        internal IManeuver Maneuver
        {
            get { return maneuver; }
        }
    }
}
