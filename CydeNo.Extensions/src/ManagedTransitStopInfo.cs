using Windows.UI;
using System.Device.Location;
using System.Collections.Generic;
using System.Linq;

using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Read-only view of a native stop; the list properties are lazy projections over native lists.
    /// </summary>
    public class ManagedTransitStopInfo
    {
        private readonly ITransitStopInfo transitStopInfo;

        internal ManagedTransitStopInfo(ITransitStopInfo transitStopInfo)
        {
            this.transitStopInfo = transitStopInfo;
        }

        /// <summary>
        /// Gets the list of lines that depart from this stop.
        /// </summary>
        public IEnumerable<ManagedTransitLineInfo> DepartingLines
        {
            // Deferred: each enumeration wraps the native list items again.
            get { return GetLineInfo(transitStopInfo.DepartingLines); }
        }

        /// <summary>
        /// Gets the list of system information for systems that leave the location.
        /// </summary>
        public IEnumerable<ManagedTransitSystemInfo> DepartingSystems
        {
            get { return GetSystemInfo(transitStopInfo.DepartingSystems); }
        }

        /// <summary>
        /// Gets the informal name for this stop, if the stop has one.
        /// </summary>
        public string InformalName
        {
            get { return transitStopInfo.InformalName; }
        }

        /// <summary>
        /// Gets the list of lines that stop at this location.
        /// </summary>
        public IEnumerable<ManagedTransitLineInfo> Lines
        {
            get { return GetLineInfo(transitStopInfo.Lines); }
        }

        /// <summary>
        /// Gets the set of all line types that stop at this location.
        /// </summary>
        public ManagedTransitType LineTypes
        {
            get { return (ManagedTransitType)transitStopInfo.LineTypes; }
        }

        /// <summary>
        /// Gets the official agency-assigned name for the transit stop.
        /// </summary>
        public string OfficialName
        {
            get { return transitStopInfo.OfficialName; }
        }

        /// <summary>
        /// Gets the operating hours for a transit stop.
        /// </summary>
        public ManagedOperatingHours OperatingHours
        {
            // A new ManagedOperatingHours wrapper is made on every read.
            get { return new ManagedOperatingHours(transitStopInfo.OperatingHours); }
        }

        /// <summary>
        /// Gets the operating hours for the parking facility.
        /// </summary>
        public ManagedOperatingHours ParkingHours
        {
            get { return new ManagedOperatingHours(transitStopInfo.ParkingHours); }
        }

        /// <summary>
        /// Gets a value indicating the size of the parking capability available to the transit stop.
        /// </summary>
        public ManagedTransitStopParkingSize ParkingSize
        {
            get { return (ManagedTransitStopParkingSize)transitStopInfo.ParkingSize; }
        }

        /// <summary>
        /// Gets places ID for the transit stop. This information is specific to the technology used by CydeNo for AR Maps for tram station signage.
        /// </summary>
        public string PlacesId
        {
            get { return transitStopInfo.PlacesId; }
        }

        /// <summary>
        /// Gets the location of the stop.
        /// </summary>
        public GeoCoordinate Position
        {
            // The native position is converted to a new GeoCoordinate on every read.
            get { return transitStopInfo.Position.ToDeviceGeoCoordinate(); }
        }

        /// <summary>
        /// Gets additional attributes describing the transit stop.
        /// </summary>
        public ManagedTransitStopAttribute StopAttributes
        {
            get { return (ManagedTransitStopAttribute)transitStopInfo.StopAttributes; }
        }

        /// <summary>
        /// Gets all transit systems that service this stop, such as Bay Area Rapid Transit - BART, Shuttle Bus route 36, and so on.        
        /// </summary>
        public IEnumerable<ManagedTransitSystemInfo> Systems
        {
            get { return GetSystemInfo(transitStopInfo.Systems); }
        }

        /// <summary>
        /// Gets the list of lines that terminate at the stop.
        /// </summary>
        public IEnumerable<ManagedTransitLineInfo> TerminatingLines
        {
            get { return GetLineInfo(transitStopInfo.TerminatingLines); }
        }

        /// <summary>
        /// Gets the list of all transit systems that terminate in this location.
        /// </summary>
       public IEnumerable<ManagedTransitSystemInfo> TerminatingSystems
        {
            get { return GetSystemInfo(transitStopInfo.TerminatingSystems); }
        }

        /// <summary>
        /// Gets the list of lines that provide transfer at this stop.
        /// </summary>
        public IEnumerable<ManagedTransitLineInfo> Transfers
        {
            get { return GetLineInfo(transitStopInfo.Transfers); }
        }

        /// <summary>
        /// Lazy Select: items are wrapped while the caller enumerates, so each pass makes new
        /// wrappers and shows the native list's contents at that moment.
        /// </summary>
        protected IEnumerable<ManagedTransitLineInfo> GetLineInfo(IList<ITransitLineInfo> transitLine)
        {
            return transitLine.Select(x => new ManagedTransitLineInfo(x));
        }

        /// <summary>
        /// Deferred in the same way as GetLineInfo; each enumeration makes new system wrappers.
        /// </summary>
        protected IEnumerable<ManagedTransitSystemInfo> GetSystemInfo(IList<ITransitSystemInfo> transitSystem)
        {
            return transitSystem.Select(x => new ManagedTransitSystemInfo(x));
        }
    }
}
