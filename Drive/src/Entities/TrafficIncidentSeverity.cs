namespace Drive.Entities
{
    /// <summary>
    /// Traffic incident severities
    /// </summary>
    public enum TrafficIncidentSeverity
    {
        /// <summary>
        /// Normal traffic incident
        /// </summary>
        Normal = 0,

        /// <summary>
        /// A high traffic incident
        /// </summary>
        High,

        /// <summary>
        /// A very high traffic incident
        /// </summary>
        VeryHigh,

        /// <summary>
        /// A blocking incident
        /// </summary>
        Blocking
    }
}
