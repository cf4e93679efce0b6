namespace Drive.Entities
{
    /// <summary>
    /// Unit system to be used
    /// </summary>
    public enum UnitSystem
    {
        /// <summary>
        /// Metric system
        /// </summary>
        Metric,
        /// <summary>
        /// ImperialUS system
        /// </summary>
        ImperialUS,
        /// <summary>
        /// Imperial UK system
        /// </summary>
        ImperialUK
    }
}
