namespace CydeNo.OneWorld
{
    using System.Collections.Generic;
    using NokiaRegistryUtils;

    /// <summary>
    /// Provides interface for map settings.
    /// </summary>
    public interface IMapSettings
    {
        /// <summary>
        /// Gets available map themes.
        /// </summary>
        IReadOnlyCollection<ThemeType> AvailableMapThemes { get; }

        /// <summary>
        /// Gets a value indicating whether positioning is enabled.
        /// </summary>
        bool IsPositioningEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether "my position" info bubble is opened.
        /// </summary>
        bool IsMyPositionInfoBubbleOpened { get; }

        /// <summary>
        /// Gets user selection of unit settings for display user info. Available options are system default, metric and imperial.
        /// </summary>
        UnitSystem RegionUnits { get; }

        /// <summary>
        /// Gets user selection of ReverseGeoCoderMode.Online, ReverseGeoCoderMode.Offline or ReverseGeoCoderMode.Hybrid
        /// </summary>
        ReverseGeoCoderMode ReverseGeoCoderMode { get; }

        /// <summary>
        /// Get a value indicating whether the map is zoomable?
        /// </summary>
        bool IsZoomControlVisible { get; }
    }
}
