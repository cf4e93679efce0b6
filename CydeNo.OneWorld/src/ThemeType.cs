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
        /// Night colours.
        /// </summary>
        Night = 32,

        /// <summary>
        /// Satellite images with the map drawn over them.
        /// </summary>
        Hybrid = 64,

        /// <summary>
        /// Light colours.
        /// </summary>
        Light = 128,

        /// <summary>
        /// Carbon (light grey) colours.
        /// </summary>
        Carbon = 256,

        /// <summary>
        /// Dark colours.
        /// </summary>
        Dark = 512,

        /// <summary>
        /// Colourful style, as on pinned tiles.
        /// </summary>
        Colorful = 1024,

        /// <summary>
        /// Style of live tile images.
        /// </summary>
        Tile = 2048,

        /// <summary>
        /// Configuration to have all themes.
        /// </summary>
        All = Map | Transit | Satellite | Traffic | SatelliteDay
    }
}
