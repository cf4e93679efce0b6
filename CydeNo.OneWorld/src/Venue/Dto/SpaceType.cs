namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Describes Space types:
    /// * Space: Individual spaces i.e. offices, stores and the like,
    /// * Facility: Facilities i.e. elevators, escalators, restrooms and the like
    /// </summary>
    public enum SpaceType
    {
        /// <summary>
        /// Space type: Space
        /// </summary>
        Space,

        /// <summary>
        /// Space type: Facility
        /// </summary>
        Facility
    }
}
