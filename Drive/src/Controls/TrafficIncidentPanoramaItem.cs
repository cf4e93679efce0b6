using Nokia.CALTATO;

namespace Drive.Controls
{
    /// <summary>
    /// One traffic incident as the traffic control shows it.
    /// </summary>
    public class TrafficIncidentPanoramaItem
    {
        /// <summary>
        /// Gets or sets the incident icon.
        /// </summary>
        public IIcon Icon { get; set; }

        /// <summary>
        /// Gets or sets the incident text.
        /// </summary>
        public string EventText { get; set; }

        /// <summary>
        /// Gets or sets the affected length in meters.
        /// </summary>
        public uint AffectedLength { get; set; }

        /// <summary>
        /// Gets or sets the affected streets.
        /// </summary>
        public string AffectedStreets { get; set; }

        /// <summary>
        /// Gets or sets the time of the last update.
        /// </summary>
        public uint UpdateDate { get; set; }

        /// <summary>
        /// Gets or sets the severity color.
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the category text.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the severity text or the delay.
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// Gets or sets the free speed.
        /// </summary>
        public uint SpeedLimit { get; set; }
    }
}
