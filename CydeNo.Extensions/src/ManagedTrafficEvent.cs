using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Read-only view of a native traffic event; numeric values are cast from the native types to
    /// int on each read.
    /// </summary>
    public class ManagedTrafficEvent
    {
        private readonly ITrafficEvent trafficEvent;

        internal ManagedTrafficEvent(ITrafficEvent trafficEvent)
        {
            this.trafficEvent = trafficEvent;
        }

        /// <summary>
        /// Gets the date when the event occurred for the first time.
        /// </summary>
        public int ActivationDate
        {
            // The native date is cast to int unchanged; no conversion to a DateTime is made.
            get { return (int)trafficEvent.ActivationDate; }
        }

        /// <summary>
        /// Gets the distance in centimeters that is affected by the event.
        /// </summary>
        public int AffectedLength
        {
            // The value is in centimeters, so 1 km is 100000.
            get { return (int)trafficEvent.AffectedLength; }
        }

        /// <summary>
        /// Gets all affected streets that might be affected the traffic event. All streets are comma separated.
        /// </summary>
        public string AffectedStreets
        {
            // Split on commas to get the single street names.
            get { return trafficEvent.AffectedStreets; }
        }

        /// <summary>
        /// Gets the speed limit in cms/sec for this event.
        /// </summary>
        public int EstimatedSpeedLimit
        {
            // In cm/s; 50 km/h is about 1389 cm/s.
            get { return (int)trafficEvent.EstimatedSpeedLimit; }
        }

        /// <summary>
        /// Gets the descriptional text for the event.
        /// </summary>
        public string EventText
        {
            get { return trafficEvent.EventText; }
        }

        /// <summary>
        /// Gets the street that is affected the traffic event.
        /// </summary>
        public string FirstAffectedStreet
        {
            get { return trafficEvent.FirstAffectedStreet; }
        }

        /// <summary>
        /// Gets whether the event is active.
        /// </summary>
        public bool IsActive
        {
            get { return trafficEvent.IsActive; }
        }

        /// <summary>
        /// Gets whether the event is reroutable.
        /// </summary>
        public bool IsReroutable
        {
            get { return trafficEvent.IsReroutable; }
        }

        /// <summary>
        /// Gets if the event is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return trafficEvent.IsVisible; }
        }

        /// <summary>
        /// Gets the speed limit in cms/sec.
        /// </summary>
        public int SpeedLimit
        {
            // The same unit as EstimatedSpeedLimit: 1389 cm/s is about 50 km/h.
            get { return (int)trafficEvent.SpeedLimit; }
        }

        /// <summary>
        /// Gets the date when the event was last updated.
        /// </summary>
        public int UpdateDate
        {
            // The raw value is cast to int in the same way as ActivationDate.
            get { return (int)trafficEvent.UpdateDate; }
        }
    }
}
