/*
 * Static helpers shared by the services. They read the current UI, region and map languages and
 * map them to short codes. They get and set dictionary entries and build or parse URL query
 * strings. They walk the Silverlight visual tree up, down and breadth-first, and build map
 * bounding rectangles by converting meters to degrees with decimal arithmetic. A few device and
 * number utilities are also here. The helpers keep no state, and each one works only on its
 * arguments and on ambient culture and device values.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Info;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld;
using Place = CydeNo.Services.Entities.Place.Place;
using SearchResult = CydeNo.Services.Entities.Place.SearchResult;

namespace CydeNo.Services
{
    /// <summary>
    /// Contains helper routines that are used by the library
    /// </summary>
    public static class Helper
    {
        #region readonly properties
        /// <summary>
        /// These four bounds describe the whole globe, and CheckAndResetBoundingBox uses them as
        /// its fallback rectangle.
        /// </summary>
        private const double LeftLong = -180.0;
        private const double TopLat = 90.0;
        private const double RightLong = 180.0;
        private const double BottomLat = -90.0;
        #endregion

        #region public properties
        public static CultureInfo GetCurrentLanguage
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        public static CultureInfo GetCurrentRegionLanguage
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }
        }

        public static string GetCurrentBrowserLanguage
        {
            get
            {
                string language = null;
                // The map language takes priority. The UI culture name is used only when the map
                // reports null or an empty string.
                language = CydeNo.Extensions.MapExtensions.GetMapLanguage();
                if (!string.IsNullOrEmpty(language))
                {
                    return language;
                }

                return GetCurrentLanguage.Name;
            }
        }

        public static string GetCurrentBrowserConvertedLanguage
        {
            get
            {
                // The language is narrowed to the nearest one the place categories support.
                // Underscores are then turned into hyphens, so a value such as "en_US" comes back
                // as "en-US".
                return PlaceService.Current.PlacesApi.Categories.GetNearestSupportedLanguage(GetCurrentBrowserLanguage).Replace('_', '-');
            }
        }
        #endregion

        #region extension routines

        /// <summary>
        /// Returns the server stored under the key if it exists in the dictionary, else the local address
        /// </summary>
        public static string GetServer(this ResourceDictionary input, string key)
        {
            if (!input.Contains(key))
            {
                return "127.0.0.1/";
            }

            return (string)input[key];
        }

        public static void SetKey(this IDictionary<string, object> dictionary, string key, object value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }

        public static void ClearKey(this IDictionary<string, object> dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
            }
        }

        /// <summary>
        /// Allows strings to be formatted using curly braces '{}'
        /// E.g. "{0},{1}".Template(1, 2);
        /// </summary>
        public static string Template(this string input, params object[] values)
        {
            // A null or empty format string gives an empty result instead of an exception.
            // Otherwise formatting uses the invariant culture, so "{0}".Template(1.5) gives "1.5"
            // in every region.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            return string.Format(CultureInfo.InvariantCulture, input, values);
        }

        /// <summary>
        /// Parses the query string of the uri into a dictionary of keys and unescaped values
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(this Uri uri)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string query = string.Empty;
            // For a relative URI, Uri.Query is not available, so the query is taken from the text
            // after '?'. If there is more than one '?', the split gives more than two parts and
            // the query stays empty.
            if (uri.IsAbsoluteUri)
            {
                query = uri.Query;
            }
            else
            {
                string[] parts = uri.OriginalString.Split('?');
                if (parts.Length == 2)
                {
                    query = parts[1];
                }
            }

            // If there is no '=' anywhere, the result is an empty dictionary.
            if (!string.IsNullOrWhiteSpace(query) && query.IndexOf("=", StringComparison.Ordinal) != -1)
            {
                string q = query.Trim('?', '&');
                string[] qsParts = q.Split('&');

                char[] trimChars = new char[] { '?', ' ' };
                foreach (string linkPart in qsParts)
                {
                    int separator = linkPart.IndexOf('=');
                    // The split happens only at the first '=', so "a=b=c" gives key "a" and value
                    // "b=c". A part without '=' becomes a single element and is skipped.
                    string[] kvp = separator < 0 ? new[] { linkPart } : new[] { linkPart.Substring(0, separator), linkPart.Substring(separator + 1) };
                    if (kvp.Length > 1)
                    {
                        string key = kvp[0].Trim(trimChars);
                        string value = Uri.UnescapeDataString(kvp[1].Trim());
                        // A key that appears twice makes Dictionary.Add throw an
                        // ArgumentException. For example, "?a=1&b=x%20y" gives {a: "1", b: "x y"}.
                        parameters.Add(key, value);
                    }
                }
            }

            return parameters;
        }

        public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            try
            {
                if (dict.ContainsKey(key))
                {
                    dict[key] = value;
                }
                else
                {
                    dict.Add(key, value);
                }
            }
            catch (ArgumentException)
            {
                // Do nothing because this should only happen if there is a race-condition
                // between check for the element being there and modifying the dictionary.
                // It should then not matter to us that this value is added because if
                // another thread beats us and does it then we silently overwrite okay.
            }
        }

        public static Uri FormatQueryString(this Uri uri, Dictionary<string, string> parameters)
        {
            string url = uri.ToString();
            List<string> queryParameters = new List<string>();
            // Each value is escaped before joining. If escaping a value throws, that pair is left
            // out and the others are still appended.
            foreach (string key in parameters.Keys)
            {
                try
                {
                    queryParameters.Add("{0}={1}".Template(key, Uri.EscapeDataString(parameters[key])));
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }

            string queryString = string.Empty + string.Join("&", queryParameters.ToArray());
            if (queryString.Length > 0)
            {
                if (!url.Contains("?"))
                {
                    queryString = "?" + queryString;
                }
                else
                {
                    queryString = "&" + queryString;
                }
            }

            return new Uri(url + queryString, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Gets the ancestors of the visual tree.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            // The walk runs lazily from the nearest parent outward. It stops at the first parent
            // that is not a FrameworkElement, or at the root.
            FrameworkElement parent = node.GetVisualParent();
            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
        }

        /// <summary>
        /// Gets the children parent of the visual tree.
        /// </summary>
        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }

        /// <summary>
        /// Gets the visual child of a node with a specific index.
        /// </summary>
        public static FrameworkElement GetVisualChild(this FrameworkElement node, int index)
        {
            return VisualTreeHelper.GetChild(node, index) as FrameworkElement;
        }

        /// <summary>
        /// Gets the children of the visual tree.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualChildren(this FrameworkElement root)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); ++i)
            {
                // A child that is not a FrameworkElement is yielded as null.
                FrameworkElement node = VisualTreeHelper.GetChild(root, i) as FrameworkElement;
                yield return node;
            }
        }

        /// <summary>
        /// Gets the descendents of the visual tree.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualDescendents(this FrameworkElement root)
        {
            // This is a breadth-first walk. Each element's child sequence is queued when the
            // element is yielded, so all children come before any grandchildren, and nothing is
            // read until the caller enumerates.
            Queue<IEnumerable<FrameworkElement>> patterns = new Queue<IEnumerable<FrameworkElement>>();
            patterns.Enqueue(root.GetVisualChildren());
            while (patterns.Count > 0)
            {
                IEnumerable<FrameworkElement> elements = patterns.Dequeue();
                foreach (FrameworkElement element in elements)
                {
                    yield return element;
                    patterns.Enqueue(element.GetVisualChildren());
                }
            }
        }

        #endregion
        #region public routines

        public static Place LocationToPlace(RevGeoEntity args)
        {
            // A missing location gives null instead of a Place without coordinates.
            if (args == null || args.Location == null)
            {
                return null;
            }

            var place = new Place()
            {
                Title = args.Name,
                Location = args.Location,
                Address = args.Address
            };

            // Categories are set only when a category title exists. Otherwise the place keeps
            // whatever Categories its constructor sets.
            if (!string.IsNullOrEmpty(args.CategoryTitle))
            {
                place.Categories = new[] { new Entities.Place.Category() { Title = args.CategoryTitle, Id = args.CategoryId } };
            }

            return place;
        }

        public static string GetCurrentMARCLanguage()
        {
            string lang;
            // The browser language must match exactly, so "de-DE" gives "ger" but "de-AT" falls to
            // "int".
            switch (GetCurrentBrowserLanguage)
            {
                case "en-US":
                case "en-UK":
                    lang = "eng";
                    break;
                case "ru-RU":
                    lang = "rus";
                    break;
                case "de-DE":
                    lang = "ger";
                    break;
                case "fr-FR":
                    lang = "fre";
                    break;
                case "it-IT":
                    lang = "ita";
                    break;
                case "es-ES":
                    lang = "spa";
                    break;
                case "zh-CN":
                case "zh-TW":
                    lang = "chi";
                    break;
                default:
                    lang = "int";
                    break;
            }

            return lang;
        }

        public static LocationRectangle CreateBoundingRectangle(double north, double west, double south, double east)
        {
            return MapMathHelper.CreateBoundingRectangle(north, west, south, east);
        }

        public static LocationRectangle CreateBoundingRectangle(this GeoCoordinate center, double widthMeters, double heightMeters)
        {
            // A null or unknown center gives a default LocationRectangle rather than throwing.
            if (center == null || (center != null && center.IsUnknown))
            {
                return new LocationRectangle();
            }

            // The width in meters becomes degrees of longitude at the center's latitude, and the
            // height becomes degrees of latitude. These go to LocationRectangle's center, width
            // and height constructor. For example, at latitude 60, 1000 m wide gives about
            // 0.01797° and 1000 m high gives about 0.00898°.
            decimal marginLat = MetersToLongitude(center.Latitude, widthMeters);
            decimal marginLong = MetersToLatitude(heightMeters);
            return new LocationRectangle(center, (double)marginLat, (double)marginLong);
        }

        public static double[] BoundingBoxToDoubleArray(LocationRectangle location)
        {
            return MapMathHelper.BoundingBoxToDoubleArray(location);
        }

        public static bool IsLocationRectangleValid(LocationRectangle boundingBox)
        {
            // A rectangle counts as valid only when it is non-null and has a nonzero extent both
            // north–south and east–west.
            return boundingBox != null && boundingBox.North != boundingBox.South && boundingBox.West != boundingBox.East;
        }

        public static void CheckAndResetBoundingBox(ref LocationRectangle boundingBox)
        {
            // Since the parameter is passed by ref, the caller's variable is replaced with a
            // whole-globe rectangle.
            if (!IsLocationRectangleValid(boundingBox))
            {
                boundingBox = CreateBoundingRectangle(TopLat, LeftLong, BottomLat, RightLong);
            }
        }

        #endregion

        #region private variables & methods

        /// <summary>
        /// The first two constants are π/180 and 180/π. The third is the WGS84 equatorial radius in
        /// meters.
        /// </summary>
        private static readonly decimal DegreesToRadians = 0.0174532925199432777777777778M;
        private static readonly decimal RadiansToDegrees = 57.29577951308237993927443245M;
        private static readonly decimal EarthRadius = 6378137M;

        public static decimal MetersToLatitude(double meters)
        {
            // Meters are turned into an arc angle on the sphere, then into degrees. For example,
            // 1000 m / 6378137 × 57.2958 ≈ 0.008983°.
            return (decimal)meters / EarthRadius * RadiansToDegrees;
        }

        public static decimal MetersToLongitude(double latitude, double meters)
        {
            // Circles of latitude shrink by cos(latitude). At latitude 60 the radius halves, so
            // the same distance covers twice the degrees of longitude.
            decimal radius = EarthRadius * (decimal)Math.Cos((double)((decimal)latitude * DegreesToRadians));
            return (decimal)meters / radius * RadiansToDegrees;
        }

        #endregion

        public static bool IsLowMemoryDevice()
        {
            // Total device memory in bytes is converted to whole megabytes. Devices with 512 MB or
            // less count as low-memory.
            return (DeviceStatus.DeviceTotalMemory / 1024 / 1024) <= 512;
        }

        public static int? ToInt(this string minor)
        {
            int iminor;
            // Parsing uses the current culture. Null, empty or non-numeric input gives null
            // instead of throwing.
            return Int32.TryParse(minor, out iminor) ? (int?)iminor : null;
        }

        public static int Max<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector, int defaultlValue)
        {
            // An empty source returns the given default, where Enumerable.Max would throw an
            // InvalidOperationException.
            if (!source.Any())
            {
                return defaultlValue;
            }
            return source.Max(selector);
        }
    }
}
