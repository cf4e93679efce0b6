/*
 * Tile arithmetic for the venue overlay in Web Mercator with 256-pixel tiles. It converts between
 * coordinates, tile X/Y and quadkeys, builds the quadkeys needed at each zoom level from a
 * building's tile list, and clears cached venue tiles. A quadkey holds one base-4 digit per level,
 * so a parent key is its child minus the last digit; GetZoomLevelQuadKeys relies on this to climb
 * from zoom 20 down to 13.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.OneWorld.Venue.Helpers
{
    internal static class TilesHelper
    {
        /// <summary>
        /// Deepest zoom: GetZoomLevelQuadKeys starts here and ClearTileCache clears up to it.
        /// </summary>
        public const int MaximumTilesZoom= 20;
        /// <summary>
        /// GetZoomLevelQuadKeys stops after deriving level 13 from this level; ClearTileCache
        /// starts here.
        /// </summary>
        public const int BuildingZoomLevel = 14;
        public const int SpacesZoomLevel = 16;
        public const int BuildingsPinsZoomLevel = 15;
        public const int OnlySpacesSelectionZoomLevel = 18;
        public const uint CacheTimeout = 31557600;

        /// <summary>
        /// Beyond these latitudes the Mercator y formula in LatLongToTileXY grows without bound,
        /// reaching a division by zero at ±90.
        /// </summary>
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const double MinLongitude = -180;
        private const double MaxLongitude = 180;

        /// <summary>
        /// Clips the given GeoCoordinate in place, so the caller's object changes. Tile indexes are
        /// pixel positions divided by 256: at zoom 1 the map is 512 pixels wide, and latitude 0,
        /// longitude 0 gives pixel 256.5 on both axes, tile (1, 1).
        /// </summary>
        public static Point LatLongToTileXY(GeoCoordinate geoCoordinate, int zoom)
        {
            // Clip input values to the min/max ranges
            geoCoordinate.Latitude = Clip(geoCoordinate.Latitude, MinLatitude, MaxLatitude);
            geoCoordinate.Longitude = Clip(geoCoordinate.Longitude, MinLongitude, MaxLongitude);

            // Calculate intermediate values
            double x = (geoCoordinate.Longitude + 180) / 360;
            double sinLatitude = Math.Sin(geoCoordinate.Latitude * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);

            // Rescale input values to final pixel values
            uint mapSize = MapSize(zoom);
            // The cast truncates the clipped pixel position before the integer division by 256.
            int tileX = (int)Clip(x * mapSize + 0.5, 0, mapSize - 1) / 256;
            int tileY = (int)Clip(y * mapSize + 0.5, 0, mapSize - 1) / 256;

            // Return result
            return new Point(tileX, tileY);
        }

        /// <summary>
        /// Returns the tile's north-west corner, since its pixel origin is index times 256: tile
        /// (1, 1) at zoom 1 gives latitude 0, longitude 0.
        /// </summary>
        public static GeoCoordinate TileXYToLatLong(Point tile, int zoom)
        {
            double pixelX = tile.X * 256;
            double pixelY = tile.Y * 256;
            
            // Calculate intermediate values
            double mapSize = MapSize(zoom);
            double x = (Clip(pixelX, 0, mapSize - 1) / mapSize) - 0.5;
            double y = 0.5 - (Clip(pixelY, 0, mapSize - 1) / mapSize);

            // y runs from 0.5 at the top of the map to -0.5 at the bottom.
            double latitude = 90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI;
            double longitude = 360 * x;

            // Return result
            return MapMathHelper.GetValidatedGeoCoordinate(latitude, longitude);
        }

        /// <summary>
        /// Converts tile XY coordinates into a QuadKey at a specified level of detail.
        /// </summary>
        /// <param name="zoom">Level of detail.</param>
        /// <param name="tileX">tileX as int</param>
        /// <param name="tileY">tileY as int</param>
        /// <returns>A string containing the QuadKey.</returns>
        public static string TileXYToQuadKey(int zoom, int tileX, int tileY)
        {
            // Each level adds one digit, 1 for the X bit plus 2 for the Y bit, highest bit first:
            // zoom 3, x 3, y 5 gives "213".
            var quadKey = new StringBuilder();
            for (int i = zoom; i > 0; i--)
            {
                char digit = '0';
                int mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit++;
                    digit++;
                }
                quadKey.Append(digit);
            }
            return quadKey.ToString();
        }

        /// <summary>
        /// Dropping the last digit gives the key one zoom level up; an empty key throws.
        /// </summary>
        public static string GetParentQuadKey(string quadKey)
        {
            return quadKey.Remove(quadKey.Length - 1);
        }

        /// <summary>
        /// The first length digits give the ancestor at zoom level length.
        /// </summary>
        public static string GetParentQuadKey(string quadKey, int length)
        {
            return quadKey.Substring(0, length);
        }

        /// <summary>
        /// Returns sorted, duplicate-free quadkeys for every zoom from 20 down to 13, keyed by
        /// zoom; tiles are [x, y] pairs at zoom 20. A null list gives an empty dictionary.
        /// </summary>
        public static Dictionary<int, List<string>> GetZoomLevelQuadKeys(List<int[]> tiles)
        {
            //quadKey list for every zoom level
            var levelsQuadKeys = new Dictionary<int, List<string>>();
            if (tiles == null)
            {
                return levelsQuadKeys;
            }
            List<string> quadKeys = tiles.Select(t => TileXYToQuadKey(MaximumTilesZoom, t[0], t[1])).ToList();
            quadKeys.Sort();
            levelsQuadKeys.Add(MaximumTilesZoom, quadKeys);
            // Each pass reads level i and adds its parents at i - 1, so the pass at level 14 adds
            // the last level, 13.
            for (int i = MaximumTilesZoom; i >= BuildingZoomLevel; i--)
            {
                List<string> tilesQuadKeys = levelsQuadKeys[i];
                var parentTilesQuadKeys = new List<string>();
                foreach (string key in tilesQuadKeys)
                {
                    string parentKey = GetParentQuadKey(key);
                    if (!parentTilesQuadKeys.Contains(parentKey))
                    {
                        parentTilesQuadKeys.Add(parentKey);
                    }
                }
                parentTilesQuadKeys.Sort();
                levelsQuadKeys.Add(i - 1, parentTilesQuadKeys);
            }
            return levelsQuadKeys;
        }

        /// <summary>
        /// Clears each level's cached tiles inside the building box from zoom 14 to 20. Level index
        /// i maps to floor i - GroundFloor, so four levels with GroundFloor 1 clear sources
        /// Venue-1, Venue0, Venue1 and Venue2. A building without a bounding box is skipped.
        /// </summary>
        public static void ClearTileCache(Building building)
        {
            if (building.BoundingBox == null)
            {
                return;
            }

            var box = new Nokia.CALTATO.GeoRect
                      {
                          North = building.BoundingBox.North,
                          West = building.BoundingBox.West,
                          South = building.BoundingBox.South,
                          East = building.BoundingBox.East
                      };

            for (int i = 0; i < building.Levels.Count; i++)
            {
                int floor = i - building.GroundFloor;
                var tileSource = new Nokia.CALTATO.RasterTileSource("Venue" + floor, null);
                tileSource.ClearCache(box, (uint)BuildingZoomLevel, (uint)MaximumTilesZoom);
            }
        }

        private static double Clip(double n, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(n, minValue), maxValue);
        }

        /// <summary>
        /// Map width in pixels: 256 doubled per level, 268,435,456 at zoom 20.
        /// </summary>
        private static uint MapSize(int levelOfDetail)
        {
            return (uint) (256 << levelOfDetail);
        }
    }
}
