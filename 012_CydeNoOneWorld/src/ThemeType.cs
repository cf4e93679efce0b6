namespace CydeNo.OneWorld
{
    using System;

    /// <summary>
    /// Describes Maps theme types.
    /// </summary>
    [Flags]
    public enum ThemeType
    {
        /// <summary>
        /// Map style theme.
        /// </summary>
        Map = 1,

        /// <summary>
        /// Transit style theme.
        /// </summary>
        Transit = 2,

        /// <summary>
        /// Satellite style theme.
        /// </summary>
        Satellite = 4,

        /// <summary>
        /// Traffic style theme.
        /// </summary>
        Traffic = 8,

        /// <summary>
        /// Satellite day theme.
        /// </summary>
        SatelliteDay = 16,

        /// <summary>
        /// The plain map view (the map style theme).
        /// </summary>
        MapView = Map,

        /// <summary>
        /// Configuration to have all themes.
        /// </summary>
        All = Map | Transit | Satellite | Traffic | SatelliteDay
    }
}
