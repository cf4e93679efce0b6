/*
 * Geometry helpers for venue outlines stored as lists of [latitude, longitude] arrays. They
 * normalise a ring by closing it or rotating it to start at its westernmost point, test it for
 * self-intersection and point containment, cut it at points shared with accessor paths, and turn
 * it into map polylines, polygons or coordinate lists. The containment and intersection tests work
 * in a plane with longitude as X and latitude as Y, and both use the private segment test
 * CheckLinesIntersection.
 */
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.Services.Helpers;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Polygon = Microsoft.Phone.Maps.Controls.MapPolygon;

namespace CydeNo.OneWorld.Venue.Helpers
{
    internal static class PathHelper
    {
        /// <summary>
        /// Returns the midpoint of the latitude and longitude extents rather than an averaged
        /// centroid: latitudes 10..20 and longitudes 30..50 give (15, 40). An empty list makes Max
        /// throw.
        /// </summary>
        public static GeoCoordinate GetPathCenter(List<double[]> path)
        {
            return MapMathHelper.GetValidatedGeoCoordinate(
                ((path.Select(p => p[0]).Max() + path.Select(p => p[0]).Min()) / 2),
                ((path.Select(p => p[1]).Max() + path.Select(p => p[1]).Min()) / 2));
        }

        /// <summary>
        /// Maximum latitude becomes the north edge and minimum longitude the west edge, matching
        /// LocationRectangle's north, west, south, east argument order.
        /// </summary>
        public static LocationRectangle GetBoundingBox(List<double[]> path)
        {
            return new LocationRectangle(path.Select(p => p[0]).Max(), path.Select(p => p[1]).Min(),
                path.Select(p => p[0]).Min(), path.Select(p => p[1]).Max());
        }

        /// <summary>
        /// Closes the ring in place by appending the first point when the last differs from it; the
        /// same array instance is appended, not a copy. The list must hold at least one point,
        /// since path[0] is read unconditionally.
        /// </summary>
        public static void CheckPathIsClosed(List<double[]> path)
        {
            int count = path.Count;
            // A 1e-19 tolerance is far smaller than the gap between neighbouring doubles at
            // degree-sized values, so for most coordinates this acts as an exact comparison.
            if (Math.Abs(path[0][0] - path[count - 1][0]) > 1e-19 ||
                Math.Abs(path[0][1] - path[count - 1][1]) > 1e-19)
            {
                path.Add(path[0]);
            }
        }

        /// <summary>
        /// Rotates the list in place so the point with the smallest longitude comes first, keeping
        /// cyclic order: longitudes 5, 3, 1, 4 become 1, 4, 5, 3. An empty list is left unchanged.
        /// </summary>
        public static void CheckPathFirstPointIsMostWest(List<double[]> path)
        {
            int count = path.Count;
            if (count > 0)
            {
                double minLongitude = path[0][1];
                int startIndex = 0;
                foreach (var point in path)
                {
                    // The strict comparison keeps the earliest of several equally western points.
                    if (point[1] < minLongitude)
                    {
                        minLongitude = point[1];
                        // IndexOf compares array references, so it returns the first slot holding
                        // this same instance.
                        startIndex = path.IndexOf(point);
                    }
                }
                if (startIndex != 0)
                {
                    // Points before the new start are cut off and appended after the rest.
                    List<double[]> minPoints = path.GetRange(0, startIndex);
                    path.RemoveRange(0, startIndex);
                    path.AddRange(minPoints);
                }
            }
        }

        /// <summary>
        /// Tests every pair of segments, O(n²). Neighbouring segments share an endpoint, so such
        /// pairs are skipped by the inclusive test.
        /// </summary>
        public static bool CheckPathIsSelfIntersected(List<double[]> path)
        {
            // A closed ring repeats its first point at the end, so its first and last segments
            // also share an endpoint.
            bool closed = path.Count > 2 && path[0][0] == path[path.Count - 1][0] && path[0][1] == path[path.Count - 1][1];
            for (int i = 0; i < path.Count - 1; i++)
            {
                Point start1 = new Point(path[i][1], path[i][0]);
                Point end1 = new Point(path[i + 1][1], path[i + 1][0]);
                for (int j = 0; j < path.Count - 1; j++)
                {
                    // Skips a segment paired with itself or a direct neighbour, and in a closed
                    // ring the first/last pair, whose index gap is Count - 2: for a closed square
                    // of five points, segments 0 and 3 are not compared.
                    if (Math.Abs(i - j) > 1 && !(closed && Math.Abs(i - j) == path.Count - 2))
                    {
                        Point start2 = new Point(path[j][1], path[j][0]);
                        Point end2 = new Point(path[j + 1][1], path[j + 1][0]);
                        if (CheckLinesIntersection(start1, end1, start2, end2))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Even-odd ray casting: a horizontal ray from the point eastward past the path's extent is
        /// tested against every segment, and an odd crossing count means inside.
        /// </summary>
        public static bool CheckPointIsInsidePath(List<double[]> path, Point point)
        {
            Point min = new Point(path.Select(p => p[1]).Min(), path.Select(p => p[0]).Min());
            Point max = new Point(path.Select(p => p[1]).Max(), path.Select(p => p[0]).Max());
            // Points outside the bounding box are rejected without testing any segment.
            if (point.X >= min.X && point.Y >= min.Y && point.X <= max.X && point.Y <= max.Y)
            {
                int intersectionCount = 0;
                for (int i = 0; i < path.Count - 1; i++)
                {
                    if (CheckLinesIntersection(new Point(path[i][1], path[i][0]), new Point(path[i + 1][1], path[i + 1][0]),
                        point, new Point(max.X + 1, point.Y)))
                    {
                        intersectionCount++;
                    }
                }
                // For an open ring the closing segment from the last point back to the first is
                // tested as well, so callers need not close the path first.
                if (Math.Abs(path[0][1] - path[path.Count - 1][1]) > 1e-19 ||
                    Math.Abs(path[0][0] - path[path.Count - 1][0]) > 1e-19)
                {
                    if (CheckLinesIntersection(new Point(path[path.Count - 1][1], path[path.Count - 1][0]),
                        new Point(path[0][1], path[0][0]), point, new Point(max.X, point.Y)))
                    {
                        intersectionCount++;
                    }
                }
                return (intersectionCount % 2 == 1);
            }
            return false;
        }

        /// <summary>
        /// Puts longitude in X and latitude in Y, the layout the planar overload expects.
        /// </summary>
        public static bool CheckPointIsInsidePath(List<double[]> path, GeoCoordinate location)
        {
            Point point = new Point(location.Longitude, location.Latitude);
            return CheckPointIsInsidePath(path, point);
        }

        /// <summary>
        /// Cuts a path at points it shares exactly with accessor paths of two or more points. A
        /// match inside a piece splits it there: the shared point ends the first part and starts
        /// the second, which is appended to result and processed later. A match at a piece's end is
        /// dropped when it is an inner accessor point or the piece runs along the accessor. Pieces
        /// left with fewer than two points are removed. For path A,B,C,D,E and accessor X,C,Y the
        /// result is A,B,C and D,E.
        /// </summary>
        public static List<List<double[]>> Split(List<double[]> path, IEnumerable<Accessor> separators)
        {
            // The copy leaves the caller's list unchanged, though the point arrays themselves are
            // shared.
            var result = new List<List<double[]>> { new List<double[]>(path) };
            foreach (Accessor accessor in separators.Where(a => a.Paths != null && a.Paths.Count > 1))
            {
                // result.Count is re-read on every pass, so pieces split off during this loop are
                // visited by the same accessor.
                for (int j = 0; j < result.Count; j++)
                {
                    List<double[]> p = result[j];
                    for (int k = 0; k < accessor.Paths.Count; k++)
                    {
                        if (p.Count < 2)
                        {
                            break;
                        }
                        double[] pp = accessor.Paths[k];
                        for (int i = 0; i < p.Count; i++)
                        {
                            if (p.Count < 2)
                            {
                                break;
                            }
                            double[] point = p[i];
                            // Coordinates must match exactly; no tolerance is applied.
                            if (point[0] == pp[0] && point[1] == pp[1])
                            {
                                if (i == 0 || i == p.Count - 1)
                                {
                                    bool removePoint = false;
                                    if (k != 0 && k != accessor.Paths.Count - 1)
                                    {
                                        removePoint = true;
                                    }
                                    else
                                    {
                                        // At an accessor end the point goes only if the piece's
                                        // next point inward equals the accessor's next point, so
                                        // the piece follows the accessor.
                                        double[] neighbor = (k == 0) ? accessor.Paths[k + 1] : accessor.Paths[k - 1];
                                        double[] pointNeighbor = (i == 0) ? p[i + 1] : p[i - 1];
                                        if (neighbor[0] == pointNeighbor[0] && neighbor[1] == pointNeighbor[1])
                                        {
                                            removePoint = true;
                                        }
                                    }
                                    if (removePoint)
                                    {
                                        p.Remove(point);
                                        // Steps back so the element that moved into slot i is
                                        // examined; at i == 0 this reaches -1 and the loop
                                        // increment returns it to 0.
                                        i--;
                                    }
                                }
                                else
                                {
                                    var subPath = new List<double[]>(p.GetRange(i, p.Count - i));
                                    if (subPath.Count > 1)
                                    {
                                        result.Add(subPath);
                                    }
                                    // Leaves points 0..i in p, so the scan of p ends after this
                                    // index.
                                    p.RemoveRange(i + 1, p.Count - i - 1);
                                }
                            }
                        }
                    }
                    if (p.Count < 2)
                    {
                        result.Remove(p);
                        // Compensates for the removal so the piece that shifted into slot j is not
                        // skipped.
                        j--;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts each [latitude, longitude] pair to a GeoCoordinate without validation and pairs
        /// the line with the given colour and width.
        /// </summary>
        public static Polyline CreatePolyline(IEnumerable<double[]> path, Color color, uint thickness)
        {
            List<GeoCoordinate> locationPath = path.Select(point => new GeoCoordinate(point[0], point[1])).ToList();

            return new Polyline
            {
                Points = locationPath,
                Attribute = new LineAttribute { Width = thickness, Color = color }
            };
        }

        /// <summary>
        /// Builds a filled polygon from validated coordinates, skipping a point equal to the one
        /// just added, so repeated consecutive vertices appear once.
        /// </summary>
        public static MapPolygon CreatePolygon(IEnumerable<double[]> path, Color color)
        {

            var locationPath = new Microsoft.Phone.Maps.Controls.GeoCoordinateCollection();
            foreach (double[] point in path)
            {
                var location = MapMathHelper.GetValidatedGeoCoordinate(point[0], point[1]);

                if ((locationPath.Count == 0) || (location != locationPath.Last()))
                {
                    locationPath.Add(location);
                }
            }
            return new MapPolygon()
            {
                Path = locationPath,
                FillColor = color
            };
        }

        /// <summary>
        /// Thickness stays 1.5 up to zoom 15 and grows by 0.5 per level above it; zoom 18 gives (4
        /// / 2 - 0.5) + 1.5 = 3.0.
        /// </summary>
        public static double GetPolylineThickness(double zoomLevel)
        {
            return Math.Max((zoomLevel - 14.0) / 2.0 - 0.5, 0.0) + 1.5;
        }

        /// <summary>
        /// Skips any point within 1e-8 degrees of the last kept one, then drops the last point if
        /// it matches the first, so a closed ring comes back open. At least one point is needed,
        /// since Last and First throw on an empty result.
        /// </summary>
        public static List<GeoCoordinate> GetPath(List<double[]> list)
        {
            var result = new List<GeoCoordinate>();
            foreach (var coordinatePair in list)
            {
                double latitude = coordinatePair[0];
                double longitude = coordinatePair[1];
                if (result.Count == 0 || Math.Abs(result.Last().Latitude - latitude) > 1e-8 || Math.Abs(result.Last().Longitude - longitude) > 1e-8)
                {
                    result.Add(new GeoCoordinate(latitude, longitude));
                }
            }

            if (Math.Abs(result.Last().Latitude - result.First().Latitude) < 1e-8 && Math.Abs(result.Last().Longitude - result.First().Longitude) < 1e-8)
                result.Remove(result.Last());

            return result;
        }

        /// <summary>
        /// Solves both segments in parametric form: r is the position along the first and s along
        /// the second, and both must lie in [0, 1], so touching at an endpoint counts. Parallel or
        /// collinear segments give a near-zero divider and are reported as not intersecting, even
        /// when they overlap.
        /// </summary>
        private static bool CheckLinesIntersection(Point start1, Point end1, Point start2, Point end2)
        {
            double divider = (end1.X - start1.X) * (end2.Y - start2.Y) - (end1.Y - start1.Y) * (end2.X - start2.X);
            if (Math.Abs(divider - 0) < 1e-18)
            {
                return false;
            }
            double numerator = (start1.Y - start2.Y) * (end2.X - start2.X) - (start1.X - start2.X) * (end2.Y - start2.Y);
            double r = numerator / divider;
            numerator = (start1.Y - start2.Y) * (end1.X - start1.X) - (start1.X - start2.X) * (end1.Y - start1.Y);
            double s = numerator / divider;
            return r >= 0 && r <= 1 && s >= 0 && s <= 1;
        }
    }
}
