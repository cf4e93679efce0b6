namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    /// <summary>
    /// The layout values of one AR item that the radar draws: where it lies and how far it is.
    /// </summary>
    internal interface IARLayoutAttributesItem
    {
        uint Uid { get; }

        /// <summary>
        /// Bearing in degrees.
        /// </summary>
        float Bearing { get; }

        float PanDistance { get; }

        float SpreadDistance { get; }
    }
}
