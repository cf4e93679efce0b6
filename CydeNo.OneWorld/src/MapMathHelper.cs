/*
 * Static helpers for map geometry: angle conversion, zoom levels that fit a region into a map
 * view, Web Mercator conversion between coordinates and world pixels, and the "Lat;Lon" string
 * format. CreateBoundingRectangle is the shared factory that orders the corners of every rectangle
 * built here. GeoCoordinateToWorldPoint and PointToGeoCoordinate are the Mercator pair that
 * GetLocationRectangle uses, and NormalizedToGeo also supplies GetWorldBounds, which caps
 * GetExtendedViewGeoBounds. Cut clamps values throughout. The class holds no state besides
 * constants, so calls can come in any order.
 */
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace CydeNo.OneWorld
{
    using CydeNo.OneWorld.ImageService;

    /// <summary>
    ///  A class containing static methods used for various coordinate calculations.
    /// </summary>
    static internal class MapMathHelper
    {
        public const int North = 0;
        public const int East = 1;
        public const int South = 2;
        public const int West = 3;

        private const double DegreesPerRadians = 57.29577951308232;//180 / Math.PI;
        private const double RadiansPerDegrees = 0.017453292519943295;//Math.PI / 180;

        /// <summary>
        /// Converts a radian value to a degree value.
        /// </summary>
        /// <param name="r">The value in radians.</param>
        public static double RadianToDegree(double r)
        {
            return r * DegreesPerRadians;
        }

        /// <summary>
        /// Converts a degree value to a radian value.
        /// </summary>
        /// <param name="d">The value in degree.</param>
        public static double DegreeToRadian(double d)
        {
            return d * RadiansPerDegrees;
        }

        /// <summary>
        /// Leaves both ref targets unchanged unless inValue has exactly four entries, read as
        /// north, west, south and east. The caller's array is reused when it exists, so anyone else
        /// holding it sees the new values; otherwise a new array is created.
        /// </summary>
        public static void SetBoundingBoxCoordinates(double[] inValue, ref double[] boundingCoords, ref LocationRectangle boundingRect)
        {
            if(inValue == null || inValue.Length != 4)
            {
                return;
            }
            boundingCoords = boundingCoords ?? new double[4];
            boundingCoords[0] = inValue[0];
            boundingCoords[1] = inValue[1];
            boundingCoords[2] = inValue[2];
            boundingCoords[3] = inValue[3];

            // boundingRect becomes null if CreateBoundingRectangle rejects the values.
            boundingRect = CreateBoundingRectangle(boundingCoords[0], boundingCoords[1], boundingCoords[2], boundingCoords[3]);

        }

        /// <summary>
        /// Calculates the shortest angle between two rotated values.
        /// </summary>
        /// <param name="target">The target rotation.</param>
        /// <param name="prev">The previous rotation.</param>
        /// <returns>The new target rotation value</returns>
        public static double CalculateShortestAngle(double target, double prev)
        {
            double diff = target - prev;

            // Only a gap wider than half a turn is wrapped. Example: target 350 and prev 10 give
            // diff 340, so target becomes -10 and the turn is 20° instead of 340°. Only one 360
            // shift is applied, so a gap beyond 540° still exceeds 180.
            if (Math.Abs(diff) > 180.0)
            {
                if (diff < 0.0)
                {
                    target += 360.0;
                }
                else
                {
                    target -= 360.0;
                }
            }
            return target;
        }

        /// <summary>
        /// Margin is a Thickness struct, so the margin growth below changes only this method's
        /// copy.
        /// </summary>
        public static double GetBestFitZoomLevel(LocationRectangle bounds, Thickness margin, Size mapSize, Point transformCenter)
        {
            // A missing or degenerate map size gets the widest zoom instead of a division by zero.
            if (mapSize.Width <= 0 || mapSize.Height <= 0 || mapSize.IsEmpty)
            {
                return Map.MinimumZoom;
            }

            Point normalCenter = new Point
            {
                X = mapSize.Width * 0.5,
                Y = mapSize.Height * 0.5
            };

            Point actualCenter = new Point
            {
                X = mapSize.Width * transformCenter.X,
                Y = mapSize.Height * transformCenter.Y
            };

            // Each margin grows by how far the transform center sits from the middle, so the
            // region still fits when the map is anchored off-center.
            margin.Left += 0 + Math.Abs(normalCenter.X - actualCenter.X);
            margin.Right += 0 + Math.Abs(normalCenter.X - actualCenter.X);
            margin.Top += 0 + Math.Abs(normalCenter.Y - actualCenter.Y);
            margin.Bottom += 0 + Math.Abs(normalCenter.Y - actualCenter.Y);

            // At zoom z the world is 256·2^z pixels wide, and 512·(1−X) turns into 256 for a
            // centered transform. The base-2 log therefore solves for z. Example: a 512 px map
            // showing 360° gives log2(360/256·512/360) = log2(2) = 1.
            double zoomLevelLongitude =
              Math.Log(((360.0 / (512 * (1 - transformCenter.X))) * (mapSize.Width - (margin.Left + margin.Right))) / bounds.WidthInDegrees) / Math.Log(2);

            // Latitude is treated linearly over 180° and the map height, in the same way as
            // longitude.
            double zoomLevelLatitude =
                Math.Log(((180.0 / (512 * (1 - transformCenter.Y))) * (mapSize.Height - (margin.Top + margin.Bottom))) / bounds.HeightInDegrees) / Math.Log(2);

            // The smaller level is taken so that both the width and the height fit.
            double zoomLevel = Math.Min(zoomLevelLongitude, zoomLevelLatitude);

            // A zero-degree bounds side gives an infinite level, which clamps to MaximumZoom. No
            // usable pixels gives a NaN or negative infinite level. double.CompareTo ranks NaN
            // below every number, so Cut returns MinimumZoom in those cases.
            return Cut(zoomLevel, Map.MinimumZoom, Map.MaximumZoom);
        }

        /// <summary>
        /// Gets the zoom level at which both coordinates fit into a map of the given size.
        /// </summary>
        public static double GetBestFitZoomLevel(GeoCoordinate a, GeoCoordinate b, double height, double width)
        {
            // The parameters arrive as height then width, but Size takes width first. The call
            // uses no margins and a centered transform.
            return GetBestFitZoomLevel(LocationRectangle.CreateBoundingRectangle(a, b), new Thickness(), new Size(width, height), new Point(0.5, 0.5));
        }

        /// <summary>
        /// Gets the bearing between two GeoCoordinates.
        /// </summary>
        /// <param name="a">GeoCoordinate a</param>
        /// <param name="b">GeoCoordinate b</param>
        public static double GetBearingBetweenCoordinates(GeoCoordinate a, GeoCoordinate b)
        {
            if (a == null || b == null)
            {
                return 0;
            }
            // The differences are used as flat planar offsets, and the result is in radians
            // clockwise from north. Example: b due east gives atan2(0, +) = 0 and a result of π/2,
            // while b due north gives 0. Results range from −π/2 to 3π/2.
            return DegreeToRadian(90) - Math.Atan2(b.Latitude - a.Latitude, b.Longitude - a.Longitude);
        }

        /// <summary>
        /// Converts a string that has a specific format ("Lat;Lon") to GeoCoordinate, with the respective latitude and longitude.
        /// </summary>
        /// <param name="query">The string to parse</param>
        /// <returns>A GeoCoordinate with the format "Latitude;Longitude"</returns>
        public static GeoCoordinate ConvertStringToGeoCoordinate(string query)
        {
            // This matches the text that ConvertGeoCoordinateToString writes for an unknown
            // coordinate, so the two methods round-trip it.
            if (!string.IsNullOrEmpty(query) && query.Equals(GeoCoordinate.Unknown.ToString()))
            {
                return GeoCoordinate.Unknown;
            }

            if (query == null)
            {
                return null;
            }

            var split = query.Split(';');
            // The input needs exactly one ';' with text on both sides. An empty string splits into
            // a single part and returns null.
            if (split.Length != 2 || string.IsNullOrEmpty(split[0]) || string.IsNullOrEmpty(split[1]))
            {
                return null;
            }
            double lat, lon = 0;

            // Parsing uses the invariant culture, so '.' is the decimal mark, and
            // NumberStyles.Number allows signs and thousands separators but no exponent. Example:
            // "52.5;13.4" gives (52.5, 13.4), while "95;0" fails AreValidCoordinates and returns
            // null.
            var areValidCoords = double.TryParse(split[0], NumberStyles.Number, CultureInfo.InvariantCulture, out lat)
                                 && double.TryParse(split[1], NumberStyles.Number, CultureInfo.InvariantCulture, out lon) && AreValidCoordinates(lat, lon);

            return areValidCoords ? new GeoCoordinate(lat, lon) : null;
        }

        /// <summary>
        /// Converts a GeoCoordinate to a string that has the format "Latitude;Longitude"
        /// </summary>
        /// <param name="coordinate">The GeoCoordinate to parse</param>
        /// <returns>A string with the format "Lat;Lon"</returns>
        public static string ConvertGeoCoordinateToString(GeoCoordinate coordinate)
        {
            if(coordinate == null)
            {
                return string.Empty;
            }
            if (coordinate.IsUnknown)
            {
                return GeoCoordinate.Unknown.ToString();
            }
            // Invariant formatting matches the parser, whatever the phone's culture.
            return string.Format("{0};{1}",
                                 coordinate.Latitude.ToString(CultureInfo.InvariantCulture),
                                 coordinate.Longitude.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Calculates the amount of miliseconds required to make the transition between targetAngle and oldAngle.
        /// </summary>
        public static TimeSpan CalculateDuration(double targetAngle, double oldAngle, double rotationSpeedFactor)
        {
            double angle = Math.Abs(targetAngle - oldAngle);
            // rotationSpeedFactor is the milliseconds for a full turn. Example: 90° at 1000 gives
            // 250 ms. The raw difference is used without wrapping, so callers pass an angle
            // already adjusted by CalculateShortestAngle.
            double duration = angle * rotationSpeedFactor / 360;
            return TimeSpan.FromMilliseconds(duration);
        }

        /// <summary>
        /// Computes the distance in meters between two GeoCoordinates.
        /// </summary>
        public static double GetDistanceBetweenGeoCoordinates(GeoCoordinate a, GeoCoordinate b)
        {
            // Both arguments must be non-null, since they are read without a check.
            var dLat = DegreeToRadian(b.Latitude - a.Latitude);
            var dLon = DegreeToRadian(b.Longitude - a.Longitude);
            var lat1 = DegreeToRadian(a.Latitude);
            var lat2 = DegreeToRadian(b.Latitude);

            var havLat = Math.Sin(dLat / 2) * Math.Sin(dLat / 2);
            var havLon = Math.Sin(dLon / 2) * Math.Sin(dLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);

            var ha = havLat + havLon;
            // This is the haversine formula: c is the central angle in radians.
            var c = 2 * Math.Atan2(Math.Sqrt(ha), Math.Sqrt(1 - ha));

            // A 6371 km Earth radius is used, converted to meters.
            return 6371 * c * 1000;
        }

        public static bool IsLocationRectangleValid(LocationRectangle boundingBox)
        {
            // A box with zero width, zero height or any NaN edge counts as invalid.
            return boundingBox != null && boundingBox.North != boundingBox.South &&  boundingBox.West != boundingBox.East
                && !Double.IsNaN(boundingBox.North) && !Double.IsNaN(boundingBox.South)
                && !Double.IsNaN(boundingBox.West) && !Double.IsNaN(boundingBox.East);
        }

        /// <summary>
        /// Any exception from the LocationRectangle constructor is swallowed and null is returned,
        /// so callers must handle null.
        /// </summary>
        public static LocationRectangle CreateBoundingRectangle(double north, double west, double south, double east)
        {
            try
            {
                // An edge at exactly 180 is moved 1e-13 inward before the rectangle is built.
                if (west == 180.0)
                {
                    west -= 1e-13;
                }
                if (east == 180.0)
                {
                    east -= 1e-13;
                }
                // Min and Max order the corners, so arguments may come in either order. A pair
                // with west greater than east is swapped, so the result always spans from the
                // smaller to the larger longitude.
                return new LocationRectangle(Math.Max(north, south),Math.Min(west, east),Math.Min(north, south),Math.Max(west, east));
            }
            catch (Exception)
            {
                //validation fail
            }

            return null;
        }

        public static double[] BoundingBoxToDoubleArray(LocationRectangle location)
        {
            if (location != null)
            {
                // The array order matches the order CreateBoundingRectangle and
                // SetBoundingBoxCoordinates expect.
                return new[] { location.North, location.West, location.South, location.East };
            }
            return null;
        }

        public static bool ComparePositions(GeoCoordinate first, GeoCoordinate second, int accuracy = 10)
        {
            // A negative accuracy is treated as 0 decimal places. Example: with accuracy 2,
            // latitudes 1.234 and 1.2349 both round to 1.23 and count as equal.
            accuracy = accuracy < 0 ? 0 : accuracy;
            if (first != null && second != null)
            {
                var dblFirstLat = Math.Round(first.Latitude, accuracy);
                var dblSecondLat = Math.Round(second.Latitude, accuracy);

                if (dblFirstLat.Equals(dblSecondLat))
                {
                    if (Math.Round(first.Longitude, accuracy).Equals(Math.Round(second.Longitude, accuracy)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool ValueInRange(double value, double min, double max)
        {
            return (value >= min) && (value <= max);
        }

        /// <summary>
        /// The upper bound is applied first and the lower bound second, so lowerBound wins if the
        /// bounds are inverted. The non-generic IComparable makes value types box on each
        /// comparison.
        /// </summary>
        public static T Cut<T>(this T value, T lowerBound, T upperBound) where T : IComparable
        {
            T result = value;
            if (result.CompareTo(upperBound) > 0)
            {
                result = upperBound;
            }

            if (result.CompareTo(lowerBound) < 0)
            {
                result = lowerBound;
            }
            return result;
        }

        public static bool WithinGeoBounds(this LocationRectangle bounds, GeoCoordinate point)
        {
            if(point == null)
            {
                return false;
            }
            // The point becomes a zero-size rectangle, so Intersects decides containment.
            return bounds.Intersects(LocationRectangle.CreateBoundingRectangle(new[] { point }));
        }

        public static bool WithinBounds(Rect bounds, Point point)
        {
            // Only the rect's Width and Height are used: the point is taken relative to the rect's
            // origin, and the edges count as inside.
            return ValueInRange(point.X, 0.0, bounds.Width) && ValueInRange(point.Y, 0.0, bounds.Height);
        }

        public static Point GetCenterBetweenPoints(Point a, Point b)
        {
            // Adding half the gap to the smaller value gives the same midpoint as (a+b)/2.
            return new Point
            {
                X = a.X > b.X
                        ? b.X + (a.X - b.X) / 2.0
                        : a.X + (b.X - a.X) / 2.0,
                Y = a.Y > b.Y
                        ? b.Y + (a.Y - b.Y) / 2.0
                        : a.Y + (b.Y - a.Y) / 2.0
            };
        }

        /// <summary>
        /// Gets the point halfway between two GeoCoordinates.
        /// </summary>
        public static GeoCoordinate GetCenterBetweenGeoCoordinates(GeoCoordinate a, GeoCoordinate b)
        {
            // This is a plain arithmetic mean of the degree values.
            return new GeoCoordinate((a.Latitude + b.Latitude) / 2.0, (a.Longitude + b.Longitude) / 2.0);
        }

        /// <summary>
        /// Gets the initial great-circle bearing from one GeoCoordinate to another, in radians clockwise from north.
        /// </summary>
        public static double GetAngleBetweenGeoCoordinates(GeoCoordinate from, GeoCoordinate to)
        {
            double lat1 = DegreeToRadian(from.Latitude), lat2 = DegreeToRadian(to.Latitude), dLon = DegreeToRadian(to.Longitude - from.Longitude);
            // The result lies in (−π, π]: 0 means north and π/2 means east.
            return Math.Atan2(Math.Sin(dLon) * Math.Cos(lat2), Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon));
        }

        /// <summary>
        /// Converts a GeoCoordinate to Web Mercator pixels on a 256 * 2^zoom world (y grows southwards).
        /// </summary>
        public static Point GeoCoordinateToWorldPoint(GeoCoordinate coordinate, double zoom)
        {
            double size = 256 * Math.Pow(2, zoom);
            double sinLatitude = Math.Sin(DegreeToRadian(coordinate.Latitude));
            // Example: (0, 0) at zoom 0 maps to (128, 128), the middle of the 256 px world. A
            // latitude of ±90 makes the log argument 0 or divide by zero, giving an infinite y.
            return new Point(((coordinate.Longitude + 180) / 360) * size, (0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI)) * size);
        }

        /// <summary>
        /// Converts Web Mercator world pixels at a zoom level back to a GeoCoordinate.
        /// </summary>
        public static GeoCoordinate PointToGeoCoordinate(Point point, double zoom)
        {
            double size = 256 * Math.Pow(2, zoom);
            // Division by the world size normalizes to the 0..1 square, and NormalizedToGeo clamps
            // anything outside it.
            return NormalizedToGeo(new Point(point.X / size, point.Y / size));
        }

        /// <summary>
        /// Gets the area that the view pixel bounds show when the map puts the center at its transform center
        /// (relative to the bounds' size) at the zoom level.
        /// </summary>
        public static LocationRectangle GetLocationRectangle(GeoCoordinate center, double zoom, Point transformCenter, Rect viewPixelBounds)
        {
            Point world = GeoCoordinateToWorldPoint(center, zoom);
            // The origin is the world pixel at the view's top-left when center sits at the
            // transformCenter fraction. Example: transformCenter (0.5, 0.5) and a 400×800 view put
            // the origin at world − (200, 400).
            double originX = world.X - viewPixelBounds.Width * transformCenter.X, originY = world.Y - viewPixelBounds.Height * transformCenter.Y;
            // Adding the bounds' own offsets makes a view rect that is inset inside the control
            // map to the matching geo area.
            GeoCoordinate northWest = PointToGeoCoordinate(new Point(originX + viewPixelBounds.Left, originY + viewPixelBounds.Top), zoom);
            GeoCoordinate southEast = PointToGeoCoordinate(new Point(originX + viewPixelBounds.Right, originY + viewPixelBounds.Bottom), zoom);
            return CreateBoundingRectangle(northWest.Latitude, northWest.Longitude, southEast.Latitude, southEast.Longitude);
        }

        public static bool AreValidCoordinates(double lat, double lon)
        {
            return ValueInRange(lat, -90.0, 90.0) && ValueInRange(lon, -180.0, 180.0);
        }

        public static double GetDistanceBetweenPoints(Point a, Point b)
        {
            return Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2));
        }

        public static LocationRectangle GetWorldBounds()
        {
            var upperLeft = NormalizedToGeo(new Point(0, 0));
            var lowerRight = NormalizedToGeo(new Point(1, 1));

            // The corners of the normalized square give about ±85.05° latitude and ±180°
            // longitude, the Mercator limits. CreateBoundingRectangle then nudges east just below
            // 180.
            return CreateBoundingRectangle(upperLeft.Latitude, upperLeft.Longitude, lowerRight.Latitude, lowerRight.Longitude);
        }

        public static GeoCoordinate NormalizedToGeo(Point coordinate)
        {
            double x = coordinate.X - 0.5;
            double y = 0.5 - coordinate.Y;
            // This is inverse Mercator. Example: normalized y = 0 gives y = 0.5, and 90 −
            // 360·atan(e^−π)/π ≈ 85.05°.
            double lat = 90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI;
            double lon = 360 * x;

            // Clamping keeps points outside the world square at valid latitude and longitude
            // values.
            lat = Cut(lat, -90.0, 90.0);
            lon = Cut(lon, -180.0, 180.0);

            return new GeoCoordinate(lat, lon);
        }

        public static LocationRectangle CreateMaxSizeRect(this LocationRectangle box, double widthInDegrees,
                                                                      double heightInDegrees)
        {

            // The box only grows to reach the requested size and never shrinks. Example: a 10°×10°
            // box with a 20×5 request becomes 20° wide and 10° tall around the same center.
            var maxWidth = Math.Max(box.WidthInDegrees, widthInDegrees);
            var maxHeight = Math.Max(box.HeightInDegrees, heightInDegrees);
            // Corners are clamped one by one, so near a pole or ±180 the result is no longer
            // centered on the box.
            var topLeft =
                GetValidatedGeoCoordinate(box.Center.Latitude + (maxHeight / 2), box.Center.Longitude - (maxWidth / 2));
            var bottomRight =
                GetValidatedGeoCoordinate(box.Center.Latitude - (maxHeight / 2), box.Center.Longitude + (maxWidth / 2));
            return new LocationRectangle(topLeft, bottomRight);
        }

        public static GeoCoordinate GetAdjustedCoordinate(GeoCoordinate coordinate, Point offset, double zoom)
        {
            // A zero offset returns the same instance unchanged.
            if ((Math.Abs(offset.X) > 0 || Math.Abs(offset.Y) > 0))
            {
                // The zoom is clamped first, so an out-of-range zoom is treated as the nearest
                // supported level.
                zoom = Cut(zoom, Map.MinimumZoom, Map.MaximumZoom);
                var sinLatitude = Math.Sin(coordinate.Latitude * RadiansPerDegrees);

                var pixelX = ((coordinate.Longitude + 180) / 360) * 256 * Math.Pow(2, zoom);
                var pixelY = (0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI)) * 256 * Math.Pow(2, zoom);

                // This is the Mercator projection of GeoCoordinateToWorldPoint written inline.
                // Subtracting the offset means a positive X moves the result west and a positive Y
                // moves it north.
                pixelX -= offset.X;
                pixelY -= offset.Y;

                // The object from Extensions.Clone receives the new latitude and longitude, and
                // the argument is left untouched. Unlike NormalizedToGeo, no clamping is applied.
                var adjustedCoordinate = Extensions.Clone(coordinate);

                adjustedCoordinate.Latitude = 90 - 360 * Math.Atan(Math.Exp(-(0.5 - pixelY / (256 * Math.Pow(2, zoom)))*2 * Math.PI)) / Math.PI;
                adjustedCoordinate.Longitude = 360 * (pixelX / (256 * Math.Pow(2, zoom)) - 0.5);

                return adjustedCoordinate;
            }
            return coordinate;

        }

       /// <summary>
       /// Rect is a value type, so only the returned copy shrinks. Left and Top stay put, so the
       /// whole margin comes off the right and bottom edges.
       /// </summary>
       public static Rect GetAdjustedViewPixelBounds(this Rect rect, Thickness margin)
       {
           if (rect.IsEmpty)
           {
               return rect;
           }
           // Height subtracts the top and bottom margins and width subtracts the left and right
           // ones; the rect is left unchanged when either result is not positive.
           double height = rect.Height - (margin.Top + margin.Bottom);
           double width = rect.Width - (margin.Left + margin.Right);
           if (height > 0 && width > 0)
           {
               rect.Height = height;
               rect.Width = width;
           }
           return rect;
       }

        public static Point GetPointToFitObject(Point pixelPoint, Point pointCenter, Rect bounds, FrameworkElement objectToFit, Thickness margin)
        {
            if (objectToFit == null)
            {
                return pixelPoint;
            }

            // The object is centered horizontally on pixelPoint and uses its full height
            // vertically.
            double halfWidth = objectToFit.ActualWidth / 2;
            double width = halfWidth + margin.Left;
            double width2 = halfWidth + margin.Right;
            double slightlyOffsetHeight = objectToFit.ActualHeight + margin.Top;
            double height = objectToFit.ActualHeight + margin.Bottom;

            // The center shifts by the shortfall, which pans the map to make room. Example:
            // ActualWidth 100, margin.Left 10 and pixelPoint.X 20 give width 60, so the center
            // moves 40 px left.
            if (pixelPoint.X < width)
            {
                pointCenter.X -= (width - pixelPoint.X);
            }
            else if (pixelPoint.X > (bounds.Width - width2))
            {
                pointCenter.X += (pixelPoint.X + width2 - bounds.Width);
            }

            // The top check uses the top margin and the bottom check uses the bottom margin, each
            // added to the object's full ActualHeight.
            if (pixelPoint.Y < slightlyOffsetHeight)
            {
                pointCenter.Y -= (slightlyOffsetHeight - pixelPoint.Y);
            }
            else if (pixelPoint.Y > (bounds.Height - height))
            {
                pointCenter.Y += (pixelPoint.Y + height - bounds.Height);
            }

            return pointCenter;
        }

        /// <summary>
        /// Test if a coordinate is inside a planar polygon.
        /// </summary>
        /// <param name="p">The Point to be tested.</param>
        /// <param name="points">A list of points representing the polygon.</param>
        /// <returns>True if p is in the polygon.</returns>
        public static bool IsInsidePolygon(Point p, IEnumerable<Point> points)
        {
            if (points == null)
            {
                return false;
            }
            // An incoming array is used directly; any other sequence is enumerated once into an
            // array.
            Point[] arrayPoints = points as Point[] ?? points.ToArray();
            // Fewer than three points cannot enclose an area, so the result is false.
            if (arrayPoints.Length < 3)
            {
                return false;
            }
            var crossProducts = new double[arrayPoints.Length];
            for (int i = 0; i < arrayPoints.Length; i++)
            {
                // Each edge is compared with the vector from its start to p, and the last edge
                // wraps back to the first point. Coordinates are narrowed to float.
                var v = CreateVector(arrayPoints[i], p);
                var u = CreateVector(arrayPoints[i], (i == arrayPoints.Length - 1) ? arrayPoints[0] : arrayPoints[i + 1]);
                crossProducts[i] = CrossProduct(v, u);
            }

            // p is inside only when it lies on the same side of every edge, which assumes a convex
            // polygon in either winding. Example: for the square (0,0),(1,0),(1,1),(0,1) and p
            // (0.5,0.5), every product is −0.5. A point on an edge gives a zero sign and so a
            // mismatch.
            var sign = Math.Sign(crossProducts[0]);
            for (int i = 1; i < crossProducts.Length; i++)
            {
                if (Math.Sign(crossProducts[i]) != sign)
                {
                    return false;
                }
            }

            return true;
        }

        public static Vector2 CreateVector(Point a, Point b)
        {
            return new Vector2((float)(b.X - a.X), (float)(b.Y - a.Y));
        }

        /// <summary>
        /// This is the z component of the 2D cross product, and the operand order fixes the sign
        /// IsInsidePolygon compares.
        /// </summary>
        public static double CrossProduct(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// box1 is mutated in place to cover both boxes, and box2 is left unchanged.
        /// </summary>
        internal static void Add(this LocationRectangle box1, LocationRectangle box2)
        {
            box1.East = Math.Max(box1.East, box2.East);
            box1.West = Math.Min(box1.West, box2.West);
            box1.North = Math.Max(box1.North, box2.North);
            box1.South = Math.Min(box1.South, box2.South);
        }

        /// <summary>
        /// Out-of-range values are clamped to the nearest valid latitude and longitude rather than
        /// rejected.
        /// </summary>
        internal static GeoCoordinate GetValidatedGeoCoordinate(double lat, double lon)
        {
            if (AreValidCoordinates(lat, lon))
            {
                return new GeoCoordinate(lat, lon);
            }

            lat = Cut(lat, -90.0, 90.0);
            lon = Cut(lon, -180.0, 180.0);

            return new GeoCoordinate(lat, lon);
        }

        internal static LocationRectangle GetExtendedViewGeoBounds(Map map, int size = 1)
        {
            return GetExtendedViewGeoBounds(map.GetViewGeoBounds(), size);
        }

        /// <summary>
        /// Gets the view rectangle grown by size times its extent on each side, within the world bounds.
        /// </summary>
        internal static LocationRectangle GetExtendedViewGeoBounds(LocationRectangle viewRectangle, int size = 1)
        {
            LocationRectangle worldRectangle = GetWorldBounds();
            // Example: a 10°-wide view with size 1 grows by 10° on each side to 30°.
            var widthInDegrees = viewRectangle.WidthInDegrees * size;
            var heightInDegrees = viewRectangle.HeightInDegrees * size;

            // Each edge is capped at the world bounds, about ±85.05° latitude and the ±180
            // longitude edges.
            return CreateBoundingRectangle(Math.Min(viewRectangle.North + heightInDegrees, worldRectangle.North),
                                              Math.Max(viewRectangle.West - widthInDegrees, worldRectangle.West),
                                              Math.Max(viewRectangle.South - heightInDegrees, worldRectangle.South),
                                              Math.Min(viewRectangle.East + widthInDegrees, worldRectangle.East));
        }
        internal static bool IsInside(this LocationRectangle box, GeoCoordinate point)
        {
            // All four edges are inclusive.
            return (box.South <= point.Latitude) && (box.North >= point.Latitude) && (box.West <= point.Longitude) && (box.East >= point.Longitude);
        }
        internal static double GetBestFitZoomLevel(LocationRectangle bounds, Thickness margins, Size mapSize, Point transformCenter, double mapPixelDensity, MapExtension extension)
        {
            if ((bounds == null) || (extension == null) || mapSize.IsEmpty)
            {
                return Map.MinimumZoom;
            }

            // A transform center at or below 0 falls back to the middle, and any other value is
            // raised to at least 0.1. This keeps the pixel sizes below from shrinking toward zero.
            transformCenter.X = transformCenter.X <= 0 ? 0.5 : Math.Max(0.1, transformCenter.X);
            transformCenter.Y = transformCenter.Y <= 0 ? 0.5 : Math.Max(0.1, transformCenter.Y);

            // diag is the distance in meters from the bounds' center to its southeast corner, half
            // the diagonal.
            var diag = bounds.Center.GetDistanceTo(bounds.Southeast);
            // hSize and vSize are the pixels from the left and top edges to the transform center,
            // scaled by ScreenHelper.ScaleFactor / 100.
            var hSize = mapSize.Width * transformCenter.X * (ScreenHelper.ScaleFactor / 100.0);
            var vSize = mapSize.Height * transformCenter.Y * (ScreenHelper.ScaleFactor / 100.0);
            var sizeForMap = Math.Min(hSize, vSize);
            // Dividing by the cosine of the center latitude makes the value grow toward the poles.
            var diagOfScreen = diag * 100 / Math.Cos(DegreeToRadian(bounds.Center.Latitude));
            var diagOfMap = sizeForMap / mapPixelDensity;
            var zoomScale = diagOfScreen / diagOfMap;

            var contentBounds = new Rect(new Point(margins.Left, margins.Top), new Point(mapSize.Width - margins.Right, mapSize.Height - margins.Bottom));

            // The scale grows when the space up to the transform center is larger than the area
            // inside the margins.
            var extensionScale = Math.Max((hSize > contentBounds.Width) ? (hSize / contentBounds.Width) : 1,
                                          (vSize > contentBounds.Height) ? (vSize / contentBounds.Height) : 1);

            // A further 5% is added as headroom.
            zoomScale *= 1.05 * extensionScale;
            // Written as a negated "<" so that NaN also falls back to MinimumZoom and
            // Convert.ToInt32 never overflows.
            if(!(zoomScale < Int32.MaxValue))
            {
                return Map.MinimumZoom;
            }
            return extension.ZoomScaleToZoomLevel(Convert.ToInt32(zoomScale));
        }
    }
}
