/*
 * Static helpers for geographic math and for converting between three coordinate models:
 * System.Device.Location's GeoCoordinate, the phone map control's LocationRectangle, and the
 * Nokia.CALTATO coordinate, rectangle, unit and status types. They treat the earth as a sphere of
 * EARTH_RADIUS, so distances and offsets are in meters and angles are in degrees at the public
 * surface. The class keeps no mutable state, and no method depends on another having been called
 * first. A few methods change the object they are given instead of only returning a value:
 * ToSystemCoordinates on IGeoCoordinates rewrites Course, and NormalizeSpeed and ChinaShiftBack
 * write to their argument.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using Point = System.Windows.Point;
using GeoRect = Nokia.CALTATO.GeoRect;

namespace Drive.Utils
{
    public static class GeoHelper
    {
        /// <summary>
        /// Mean earth radius in meters (6371 km). Every distance, bearing offset and
        /// meters-to-degrees conversion here uses this one sphere.
        /// </summary>
        private const double EARTH_RADIUS = 6371*1E3;
        private const double THRESHOLD_REASONABLE_SPEED_MPS = 250.0; // 250 m/s equals to ~900 kmh

        /// <summary>
        /// Compares the invariant-culture text of each component rather than the doubles. The
        /// result depends only on the formatted text, so NaN matches NaN, and any two values that
        /// format to the same string count as equal. A null on either side gives false.
        /// </summary>
        public static bool GeoCoordinatesEqual(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            if (coordinate1 == null || coordinate2 == null) return false;

            var latitude1 = coordinate1.Latitude.ToString(CultureInfo.InvariantCulture);
            var longitude1 = coordinate1.Longitude.ToString(CultureInfo.InvariantCulture);
            var latitude2 = coordinate2.Latitude.ToString(CultureInfo.InvariantCulture);
            var longitude2 = coordinate2.Longitude.ToString(CultureInfo.InvariantCulture);
            return latitude1 == latitude2 && longitude1 == longitude2;
        }

        public static bool GeoCoordinatesEqual(IGeoCoordinates coordinate1, IGeoCoordinates coordinate2)
        {
            if (coordinate1 == null || coordinate2 == null) return false;

            var latitude1 = coordinate1.Latitude.ToString(CultureInfo.InvariantCulture);
            var longitude1 = coordinate1.Longitude.ToString(CultureInfo.InvariantCulture);
            var latitude2 = coordinate2.Latitude.ToString(CultureInfo.InvariantCulture);
            var longitude2 = coordinate2.Longitude.ToString(CultureInfo.InvariantCulture);
            return latitude1 == latitude2 && longitude1 == longitude2;
        }

        /// <summary>
        /// Uses exact double equality, so NaN never matches and values that differ only in the last
        /// bits do not match. There is no null check, so both arguments must be non-null.
        /// </summary>
        public static bool SimpleGeoCoordinatesEqual(this IGeoCoordinates coordinate1, IGeoCoordinates coordinate2)
        {
            return coordinate1.Latitude == coordinate2.Latitude &&
                            coordinate1.Longitude == coordinate2.Longitude;
        }

        public static double DegreesToRadians(double degrees)
        {
            var radians = degrees * Math.PI / 180.0;
            return radians;
        }

        public static double RadiansToDegrees(double radians)
        {
            var degrees = radians * 180.0 / Math.PI;
            return degrees;
        }

        /// <summary>
        /// Returns the overlap area, in square meters, of two circles given by center and radius in
        /// meters. x and y are the cosines of half the angle each chord subtends at B's and A's
        /// center, and each term 0.5·r²·(angle − sin angle) is a circular segment. Example: both
        /// radii 100 and d = 100 give x = 0.5, alpha = 2π/3 ≈ 2.094, segment ≈ 5000·1.228 ≈ 6142,
        /// total ≈ 12284 m².
        /// </summary>
        public static double CalculateCircleIntersection(GeoCoordinate centerA, uint radiusA, GeoCoordinate centerB, uint radiusB)
        {
            var d = centerA.GetDistanceTo(centerB);
            if (d >= (radiusA + radiusB))
            {   // No intersection, no overlap
                return 0;
            }
            var x = (Math.Pow(radiusB, 2) + Math.Pow(d, 2) - Math.Pow(radiusA, 2)) / (2.0 * radiusB * d);
            var y = (Math.Pow(radiusA, 2) + Math.Pow(d, 2) - Math.Pow(radiusB, 2)) / (2.0 * radiusA * d);
            var alpha = 2.0 * Math.Acos(x);
            var beta = 2.0 * Math.Acos(y);
            var overlap = 0.5 * Math.Pow(radiusB, 2) * (alpha - Math.Sin(alpha)) + 0.5 * Math.Pow(radiusA, 2) * (beta - Math.Sin(beta));
            return overlap;
        }

        /// <summary>
        /// Approximates a ground circle as a ring of points spaced 2π/100 (3.6°) apart. The radius
        /// is converted separately into latitude and longitude degrees, so the ring is wider in
        /// longitude the farther it is from the equator.
        /// </summary>
        public static IEnumerable<GeoCoordinate> CalculateCircleCoordinates(GeoCoordinate center, double radius)
        {
            var latDelta = MetersToLatitude(radius);
            var lonDelta = MetersToLongitude(center.Latitude, radius);

            const double Angle = 2.0 * Math.PI / 100.0;

            var result = new List<GeoCoordinate>();
            const double Start = 0.0;
            const double Finish = 2.0 * Math.PI;

            // At theta = 0 the offset is purely +latitude (north), and at π/2 it is purely
            // +longitude (east). The points therefore run clockwise on a north-up map.
            for (double theta = Start; theta < Finish; theta += Angle)
            {
                var latitude = Math.Cos(theta) * latDelta;
                var longitude = Math.Sin(theta) * lonDelta;
                var circleLat = center.Latitude + latitude;
                var circleLong = center.Longitude + longitude;
                result.Add(new GeoCoordinate(circleLat, circleLong));
            }
            return result;
        }

        /// <summary>
        /// Divides by the radius of the parallel at this latitude, EARTH_RADIUS·cos(latitude).
        /// Example: 1000 m is about 0.009° at the equator and about 0.018° at 60°, because cos 60°
        /// = 0.5. The result grows without bound as latitude nears ±90.
        /// </summary>
        internal static double MetersToLongitude(double latitude, double meters)
        {
            var num = EARTH_RADIUS * Math.Cos(DegreesToRadians(latitude));
            return RadiansToDegrees(meters / num);
        }

        /// <summary>
        /// Meters along a meridian to degrees of latitude. Example: 1000 / 6371000 ≈ 1.57e-4 rad ≈
        /// 0.009°.
        /// </summary>
        internal static double MetersToLatitude(double meters)
        {
            return RadiansToDegrees(meters / EARTH_RADIUS);
        }

        /// <summary>
        /// Builds the smallest rectangle holding both points by taking the larger and smaller
        /// latitude and longitude independently. The points can be given in any order.
        /// </summary>
        public static LocationRectangle GetBoundingBox(GeoCoordinate p1, GeoCoordinate p2)
        {
            double north = p1.Latitude > p2.Latitude? p1.Latitude: p2.Latitude;
            double east = p1.Longitude > p2.Longitude? p1.Longitude: p2.Longitude;
            double south = p1.Latitude < p2.Latitude? p1.Latitude: p2.Latitude;
            double west = p1.Longitude < p2.Longitude? p1.Longitude: p2.Longitude;

            return new LocationRectangle(north, west, south, east);
        }

        public static bool ContainsCoordinate(LocationRectangle box, GeoCoordinate coordinate)
        {
            // Builds a zero-size rectangle at the coordinate, so that containment can be answered
            // through the rectangle's Intersects test.
            var testCoord = new LocationRectangle(coordinate, coordinate);
            bool doesContain = box.Intersects(testCoord);
            return doesContain;
        }

        /// <summary>
        /// Works on a new rectangle built from the input's corners and returns it, so the caller's
        /// box is not written to. A null array or null entries are skipped, and with nothing to add
        /// the copy matches the input.
        /// </summary>
        public static LocationRectangle ExtendBoundingBox(this LocationRectangle bbox, GeoCoordinate [] points) 
        {
            var nbbox = new LocationRectangle(bbox.Northwest, bbox.Southeast);
            if (points != null) {
                foreach (var one in points)
                {
                    if (one != null) {
                        if (one.Latitude > nbbox.North) {
                            nbbox.North = one.Latitude;
                        }

                        if (one.Longitude > nbbox.East) {
                            nbbox.East = one.Longitude;
                        }

                        if (one.Latitude < nbbox.South) {
                            nbbox.South = one.Latitude;
                        }

                        if (one.Longitude < nbbox.West) {
                            nbbox.West = one.Longitude;
                        }
                    }
                }
            }
            return nbbox;
        }

        /// <summary>
        /// Returns null for a null or empty array. Otherwise it starts from a copy of the first box
        /// and widens each edge to the outermost value found. Entries must be non-null.
        /// </summary>
        public static LocationRectangle MergeBoundingBoxes(LocationRectangle[] bboxes)
        {
            if (bboxes == null || bboxes.Length == 0) return null;
            var nbbox = new LocationRectangle(bboxes[0].Northwest, bboxes[0].Southeast);
            for (int i = 1; i < bboxes.Length; i++)
            {
                if (bboxes[i].North > nbbox.North) {
                    nbbox.North = bboxes[i].North;
                }

                if (bboxes[i].East > nbbox.East) {
                    nbbox.East = bboxes[i].East;
                }

                if (bboxes[i].South < nbbox.South) {
                    nbbox.South = bboxes[i].South;
                }

                if (bboxes[i].West < nbbox.West) {
                    nbbox.West = bboxes[i].West;
                }
            }
            return nbbox;
        }

        /// <summary>
        /// Copies the four edges field by field. The LocationRectangle constructor takes them in
        /// north, west, south, east order.
        /// </summary>
        public static LocationRectangle GeoRectToLocationRect(this IGeoRect box)
        {
            var locBox = new LocationRectangle(box.North, box.West, box.South, box.East);
            return locBox;
        }

        public static GeoRect LocationRectToGeoRect(this LocationRectangle box)
        {
            var geoRect = new GeoRect()
            {
                North = box.North,
                West = box.West,
                South = box.South,
                East = box.East
            };
            return geoRect;
        }

        /// <summary>
        /// Copies position, motion and accuracy fields, including IsUnknown, into a new
        /// GeoCoordinates. A null input yields null.
        /// </summary>
        public static GeoCoordinates ToNMAACoordinates(this GeoCoordinate coordinate)
        {
            if (coordinate == null) return null;

            var location = new GeoCoordinates(coordinate.Latitude, coordinate.Longitude)
            {
                Altitude = coordinate.Altitude,
                Course = coordinate.Course,
                HorizontalAccuracy = coordinate.HorizontalAccuracy,
                IsUnknown = coordinate.IsUnknown,
                Speed = coordinate.Speed,
                VerticalAccuracy = coordinate.VerticalAccuracy
            };            

            return location;
        }

        public static GeoCoordinate ToSystemCoordinates(this IGeoCoordinates coordinate)
        {
            if (coordinate == null) return null;
            // An unknown input maps to the shared GeoCoordinate.Unknown instance, not to a new
            // object.
            if (coordinate.IsUnknown) return GeoCoordinate.Unknown;

            // Reduces Course on the caller's object itself before copying it, so the input stays
            // changed after the call. Example: 370 becomes 10.
            if (coordinate.Course > 360.0) coordinate.Course = coordinate.Course % 360.0;

            var location = new GeoCoordinate(coordinate.Latitude, coordinate.Longitude)
            {
                Altitude = coordinate.Altitude,
                Course = coordinate.Course,
                HorizontalAccuracy = coordinate.HorizontalAccuracy,
                Speed = coordinate.Speed,
                VerticalAccuracy = coordinate.VerticalAccuracy
            };

            return location;
        }

        // On a huge GPS drift, the altitude will differ from actual and this is not a fault getting a false positives.
        // The update interval is < 500mS so the speed is having less priority to the altitude precision.
        public static GeoCoordinate ToSystemCoordinates(this IMapMatchedLocation location)
        {
            if (location == null) return null;

            // Course is reduced modulo 360 on the copy only, and Altitude and IsUnknown are not
            // read from the input.
            var coordinate = new GeoCoordinate(location.Latitude, location.Longitude)
            {
                Course = location.Course % 360.0,
                HorizontalAccuracy = location.HorizontalAccuracy,
                Speed = location.Speed,
                VerticalAccuracy = location.VerticalAccuracy
            };

            return coordinate;
        }

        /// <summary>
        /// Enum values not matched below, including Metric, map to Metric.
        /// </summary>
        public static UnitSystem ToNMAAUnits(Entities.UnitSystem unit)
        {
            switch(unit)
            {
                case Entities.UnitSystem.ImperialUK:
                    return UnitSystem.ImperialUK;
                case Entities.UnitSystem.ImperialUS:
                    return UnitSystem.ImperialUS;
                default:
                    return UnitSystem.Metric;
            }
        }

        /// <summary>
        /// Mirror of ToNMAAUnits: any value other than the two imperial systems maps to Metric.
        /// </summary>
        public static Entities.UnitSystem ToDriveUnits(UnitSystem unit)
        {
            switch(unit)
            {
                case UnitSystem.ImperialUK:
                    return Entities.UnitSystem.ImperialUK;
                case UnitSystem.ImperialUS:
                    return Entities.UnitSystem.ImperialUS;
                default:
                    return Entities.UnitSystem.Metric;
            }
        }

        /// <summary>
        /// Starts from NoFix, so a status value not covered by the cases below also reports NoFix.
        /// </summary>
        public static PositioningStatus ToNMAAGpsStatus(GeoPositionStatus status)
        {
            var gpsStatus = PositioningStatus.NoFix;

            switch (status)
            {
                case GeoPositionStatus.Disabled:
                    gpsStatus = PositioningStatus.NoConnection;
                    break;
                case GeoPositionStatus.Initializing:
                    gpsStatus = PositioningStatus.InvalidData;
                    break;
                case GeoPositionStatus.NoData:
                    gpsStatus = PositioningStatus.NoFix;
                    break;
                case GeoPositionStatus.Ready:
                    gpsStatus = PositioningStatus.Ok;
                    break;
            }
            return gpsStatus;
        }

        public static GeoCoordinate CloneGeoCoordinate(GeoCoordinate geoCoordinate)
        {
            // A null or unknown input returns the shared Unknown instance rather than a fresh
            // copy.
            if (geoCoordinate == null || geoCoordinate.IsUnknown) return GeoCoordinate.Unknown;

            return new GeoCoordinate
            {
                Latitude = geoCoordinate.Latitude,
                Longitude = geoCoordinate.Longitude,
                Course = geoCoordinate.Course,
                Speed = geoCoordinate.Speed,
                Altitude = geoCoordinate.Altitude,
                HorizontalAccuracy = geoCoordinate.HorizontalAccuracy,
                VerticalAccuracy = geoCoordinate.VerticalAccuracy
            };
        }

        /// <summary>
        /// Unlike CloneGeoCoordinate, this has no null check, and it copies IsUnknown instead of
        /// branching on it.
        /// </summary>
        public static IGeoCoordinates CloneGeoCoordinates(IGeoCoordinates geoCoordinates)
        {
            return new GeoCoordinates(geoCoordinates.Latitude, geoCoordinates.Longitude)
            {
                Course = geoCoordinates.Course,
                Speed = geoCoordinates.Speed,
                Altitude = geoCoordinates.Altitude,
                HorizontalAccuracy = geoCoordinates.HorizontalAccuracy,
                VerticalAccuracy = geoCoordinates.VerticalAccuracy,
                IsUnknown = geoCoordinates.IsUnknown
            };
        }

        /// <summary>
        /// Haversine formula: a is the squared half-chord between the points and c is the central
        /// angle, so the result is great-circle meters. Example: (0,0) to (0,1) gives about 111195
        /// m.
        /// </summary>
        public static double GetMostPreciseDistanceBetween(IGeoCoordinates point1, IGeoCoordinates point2)
        {
            var lat1 = DegreeToRadian(point1.Latitude);
            var lon1 = DegreeToRadian(point1.Longitude);
            var lat2 = DegreeToRadian(point2.Latitude);
            var lon2 = DegreeToRadian(point2.Longitude);

            var deltaLat = lat2 - lat1;
            var deltaLon = lon2 - lon1;

            var a = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) + Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);
            var c = 2.0 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return EARTH_RADIUS * c;
        }

        /// <summary>
        /// Spherical law of cosines: the acos of the dot product of the two unit vectors is the
        /// central angle, which is then scaled to meters.
        /// </summary>
        public static double GetPreciseDistanceBetween(this IGeoCoordinates point1, IGeoCoordinates point2)
        {
            var lat1 = DegreeToRadian(point1.Latitude);
            var lon1 = DegreeToRadian(point1.Longitude);
            var lat2 = DegreeToRadian(point2.Latitude);
            var lon2 = DegreeToRadian(point2.Longitude);

            return Math.Acos(Math.Sin(lat1)*Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2)*Math.Cos(lon2 - lon1)) * EARTH_RADIUS;
        }

        /// <summary>
        /// Equirectangular approximation: the longitude difference is scaled by the cosine of the
        /// mean latitude and combined with the latitude difference by Pythagoras. This is cheaper
        /// than the trigonometric forms and closest to them over short spans.
        /// </summary>
        public static double GetDistanceBetween(IGeoCoordinates point1, IGeoCoordinates point2)
        {
            var lat1 = DegreeToRadian(point1.Latitude);
            var lon1 = DegreeToRadian(point1.Longitude);
            var lat2 = DegreeToRadian(point2.Latitude);
            var lon2 = DegreeToRadian(point2.Longitude);

            var x = (lon2 - lon1)*Math.Cos((lat1 + lat2)/2);
            var y = (lat2 - lat1);
            var dist = Math.Sqrt(x * x + y * y) * EARTH_RADIUS;

            return dist;
        }

        /// <summary>
        /// Initial great-circle bearing from point1 to point2 in degrees clockwise from north.
        /// Example: (0,0) to (0,1) gives x &gt; 0 and y = 0, so atan2 returns π/2, which is 90°.
        /// </summary>
        public static double GetAngleBetween(this IGeoCoordinates point1, IGeoCoordinates point2)
        {
            var lat1 = DegreeToRadian(point1.Latitude);
            var lon1 = DegreeToRadian(point1.Longitude);
            var lat2 = DegreeToRadian(point2.Latitude);
            var lon2 = DegreeToRadian(point2.Longitude);

            var x = Math.Sin(lon2 - lon1) * Math.Cos(lat2);
            var y = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1);
            var brng = Math.Atan2(x, y);
            var degreeBearing = RadianToDegree(brng);
            // Atan2 returns values in −180..180 degrees, so negative values are shifted into the
            // 0..360 range.
            if (degreeBearing < 0)
            {
                degreeBearing += 360;
            }
            return degreeBearing;
        }

        /// <summary>
        /// Destination-point formula: moves distance meters from point along the given bearing on
        /// the sphere. The result carries that bearing as its Course. Example: from (0,0), bearing
        /// 90 and 111195 m give (0, 1).
        /// </summary>
        public static IGeoCoordinates GetCoordinatesByDistance(this IGeoCoordinates point, double bearing, double distance)
        {
            var lat1 = DegreeToRadian(point.Latitude);
            var lon1 = DegreeToRadian(point.Longitude);
            var bearingRadians = DegreeToRadian(bearing);
            var lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(distance / EARTH_RADIUS) + Math.Cos(lat1) * Math.Sin(distance / EARTH_RADIUS) * Math.Cos(bearingRadians));
            var lon2 = lon1 + Math.Atan2(Math.Sin(bearingRadians) * Math.Sin(distance / EARTH_RADIUS) * Math.Cos(lat1), Math.Cos(distance / EARTH_RADIUS) - Math.Sin(lat1) * Math.Sin(lat2));
            return new GeoCoordinates(RadianToDegree(lat2), RadianToDegree(lon2)) {Course = bearing};
        }

        /// <summary>
        /// Asks ChinaShift for the shifted position, then moves the point by the same offset in the
        /// opposite direction. Example: latitude 30.000 shifted to 30.002 becomes 29.998. The
        /// position object is changed in place, and only when ChinaShift returns true.
        /// </summary>
        public static void ChinaShiftBack(this ISensorsAccess sensorAccess, IGeoCoordinates position)
        {
            double lat, lon;
            if (sensorAccess.ChinaShift(position.Latitude, position.Longitude, out lat, out lon))
            {
                position.Latitude = position.Latitude + (position.Latitude - lat);
                position.Longitude = position.Longitude + (position.Longitude - lon);
            }
        }

        public static bool IsValidCoordinatePair(double latitude, double longitude)
        {
            return IsValidLatitude(latitude) && IsValidLongitude(longitude);
        }

        public static bool IsValidLatitude(double latitude)
        {
            // Accepts the closed range −90..90. NaN and infinities are rejected explicitly.
            return !double.IsNaN(latitude) && !double.IsInfinity(latitude) && latitude >= -90.0 && latitude <= 90.0;
        }

        public static bool IsValidLongitude(double longitude)
        {
            // Accepts the closed range −180..180. NaN and infinities are rejected explicitly.
            return !double.IsNaN(longitude) && !double.IsInfinity(longitude) && longitude >= -180.0 && longitude <= 180.0;
        }

        /// <summary>
        /// Replaces a speed above 250 m/s with NaN on the same object and returns that object.
        /// Exactly 250 is kept, and a null input is returned as null.
        /// </summary>
        public static GeoCoordinate NormalizeSpeed(this GeoCoordinate coordinates)
        {
            if (coordinates != null && coordinates.Speed > THRESHOLD_REASONABLE_SPEED_MPS)
            {
                coordinates.Speed = double.NaN;
            }
            return coordinates;
        }

        /// <summary>
        /// Same conversion as DegreesToRadians. The distance, bearing and destination methods call
        /// this one.
        /// </summary>
        public static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        public static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI); 
        }
        
        /// <summary>
        /// Tests an axis-aligned square of half-width radius, not a circle, with inclusive edges.
        /// Example: with radius 10, a point offset by (10, 10) counts as in range even though it
        /// lies about 14.1 away.
        /// </summary>
        public static bool IsInRangeOfRadius(this Point center, Point point, double radius)
        {
            return center.Y + radius >= point.Y && center.Y - radius <= point.Y && center.X + radius >= point.X && center.X - radius <= point.X;
        }
    }
}
