using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents a concrete view of the <see cref="MapTheme"/>. You may find all supported tile types
    /// in the Themes folder (in the Nokia SDK for WP8 Announce installation directory).
    /// </summary>
    public class TileType : IEquatable<TileType>
    {
        /// <summary>
        /// Holds every predefined tile type once; lookups and the active flags below all go through
        /// this list, so a new view must be created in the static constructor and added here too.
        /// </summary>
        private static readonly List<TileType> TilesCollection;

        static TileType()
        {
            MapView = new TileType(ThemeType.Map, "map-pedestrian");
            MapTransitView = new TileType(ThemeType.Map | ThemeType.Transit, "map-transit");
            MapTrafficView = new TileType(ThemeType.Map | ThemeType.Traffic, "map-traffic");

            SatelliteView = new TileType(ThemeType.Satellite, "satellite-pedestrian");
            SatelliteTransitView = new TileType(ThemeType.Transit | ThemeType.Satellite, "satellite-transit");
            SatelliteTrafficView = new TileType(ThemeType.Satellite | ThemeType.Traffic, "satellite-traffic");

            SatelliteDayView = new TileType(ThemeType.SatelliteDay, "satellite-day-pedestrian");
            SatelliteDayTransitView = new TileType(ThemeType.Transit | ThemeType.SatelliteDay, "satellite-day-transit");
            SatelliteDayTrafficView = new TileType(ThemeType.Traffic | ThemeType.SatelliteDay, "satellite-day-traffic");

            // Order in the list decides which entry GetByType returns first; each ThemeType
            // combination appears only once, so no two entries compete.
            TilesCollection = new List<TileType>
            {
                MapView,
                SatelliteView,
                MapTransitView,
                MapTrafficView,
                SatelliteTransitView,
                SatelliteTrafficView,
                SatelliteDayView,
                SatelliteDayTransitView,
                SatelliteDayTrafficView
            };
        }

        /// <summary>
        /// Private so the nine static views are the only instances; equality relies on there being
        /// one tile per ThemeType.
        /// </summary>
        private TileType(ThemeType type, string key)
        {
            ThemeType = type;
            Key = key;
        }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world.
        /// </summary>
        public static TileType DefaultView { get { return MapView; } }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world.
        /// </summary>
        public static TileType MapView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with transit information.
        /// </summary>
        public static TileType MapTransitView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with traffic flow information (with colors).
        /// Information on the traffic conditions at the moment is shown, not the culmination of the traffic congestion
        /// for the rush hour.
        /// </summary>
        public static TileType MapTrafficView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with satellite images.
        /// </summary>
        public static TileType SatelliteView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with satellite images nad transit information.
        /// </summary>
        public static TileType SatelliteTransitView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with satellite images, traffic flow information (with colors).
        /// Information on the traffic conditions at the moment is shown, not the culmination of the traffic congestion
        /// for the rush hour.
        /// </summary>
        public static TileType SatelliteTrafficView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with high resolution satellite images.
        /// </summary>
        public static TileType SatelliteDayView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with high resolution satellite images and transport infrastructure (bus lines, stops, station, etc).
        /// </summary>
        public static TileType SatelliteDayTransitView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with high resolution satellite images, as well as traffic flow information (with colors).
        /// Information on the traffic conditions at the moment is shown, not the culmination of the traffic congestion
        /// for the rush hour.
        /// </summary>
        public static TileType SatelliteDayTrafficView { get; protected set; }

        /// <summary>
        /// Tile type indicating the pedestrian view of the world with traffic flow information (with colors).
        /// Information on the traffic conditions at the moment is shown, not the culmination of the traffic congestion
        /// for the rush hour.
        /// </summary>
        [Obsolete("Will be removed in the next version of SDK. Use a MapTrafficView instead")]
        public static TileType TrafficView
        {
            get { return MapTrafficView; }
            protected set { MapTrafficView = value; }
        }

        /// <summary>
        /// Gets the theme type(s) used by the tile.
        /// </summary>
        public ThemeType ThemeType { get; protected set; }

        /// <summary>
        /// Identificator of the Tile
        /// </summary>
        public string Key { get; protected set; }

        /// <summary>
        /// Set only through SetActiveTiles, which rewrites the flag on every tile at once.
        /// </summary>
        public bool IsActive { get; protected set; }

        /// <summary>
        /// Needs an exact flag match: Map | Transit finds MapTransitView, but Transit alone matches
        /// nothing and returns null.
        /// </summary>
        public static TileType GetByType(ThemeType id)
        {
            return TilesCollection.FirstOrDefault(x => x.ThemeType == id);
        }

        /// <summary>
        /// Returns a new list each call, so callers can change it without touching the shared
        /// collection.
        /// </summary>
        public static List<TileType> GetActiveTiles()
        {
            return TilesCollection.Where(x => x.IsActive).ToList();
        }

        /// <summary>
        /// Tiles whose ThemeType is not in the sequence become inactive, so an empty sequence
        /// deactivates all of them. The sequence is searched once per tile, nine times in all, and
        /// a null sequence throws.
        /// </summary>
        public static void SetActiveTiles(IEnumerable<ThemeType> tiles)
        {
            TilesCollection.ForEach(tile => tile.IsActive = tiles.Contains(tile.ThemeType));
        }

        /// <summary>
        /// Determines whether two values are equal.
        /// </summary>
        /// <param name="tile1">The first value to compare.</param>
        /// <param name="tile2">The second value to compare.</param>
        /// <returns>True if the specified values are equal; otherwise, false.</returns>
        public static bool operator ==(TileType tile1, TileType tile2)
        {
            // Two null references count as equal, so comparing two missing tiles gives true.
            if (ReferenceEquals(null, tile1) && ReferenceEquals(null, tile2))
            {
                return true;
            }

            if (ReferenceEquals(null, tile1) || ReferenceEquals(null, tile2))
            {
                return false;
            }

            // Equality compares only the ThemeType hash, so two tiles with the same flags are
            // equal even when their Keys differ.
            return tile1.GetHashCode() == tile2.GetHashCode();
        }

        /// <summary>
        /// Determines whether two values are not equal.
        /// </summary>
        /// <param name="tile1">The first value to compare.</param>
        /// <param name="tile2">The second value to compare.</param>
        /// <returns>True if the specified values are not equal; otherwise, false.</returns>
        public static bool operator !=(TileType tile1, TileType tile2)
        {
            return !(tile1 == tile2);
        }

        /// <summary>
        /// Throws NullReferenceException when the tile is null.
        /// </summary>
        public static implicit operator ThemeType(TileType tileType)
        {
            return tileType.ThemeType;
        }

        /// <summary>
        /// Returns null for any combination not in the collection, for example Traffic without Map
        /// or Satellite.
        /// </summary>
        public static explicit operator TileType(ThemeType themeType)
        {
            return GetByType(themeType);
        }

        /// <summary>
        /// Must stay consistent with operator ==, which compares these hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ThemeType.GetHashCode();
        }

        public override string ToString()
        {
            // Key is shown as Mode, and the current UI culture decides how the enum value is
            // formatted.
            return string.Format(CultureInfo.CurrentUICulture, "Mode={0} ThemeType={1}", this.Key, this.ThemeType);
        }

        #region Implementation of IEquatable<Tile>

        public bool Equals(TileType other)
        {
            // Goes through operator ==, so a null argument gives false because this instance is
            // never null.
            return this == other;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check keeps instances of derived types from counting as equal to a base
            // TileType.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((TileType)obj);
        }

        #endregion
    }
}
