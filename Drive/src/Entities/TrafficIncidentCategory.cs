namespace Drive.Entities
{
    /// <summary>
    /// Traffic incident categories
    /// </summary>
    public enum TrafficIncidentCategory
    {
        /// <summary>
        /// Traffic flow incident
        /// </summary>
        Flow           = 4,

        /// <summary>
        /// Construction or works
        /// </summary>
        Roadworks      = 1,

        /// <summary>
        /// Accident
        /// </summary>
        Accident       = 2,

        /// <summary>
        /// Congestion
        /// </summary>
        Congestion     = 3,

        /// <summary>
        /// Road closure
        /// </summary>
        Closure        = 5,

        /// <summary>
        /// Other
        /// </summary>
        Other          = 0
    }
}
