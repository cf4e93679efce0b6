/*
 * Reads typed values from a dictionary of URI query parameters, and converts between such
 * dictionaries and query strings. Every getter goes through GetString, which lower-cases the
 * requested name, so lookups match the lower-cased keys that ParseURIParameters produces. A getter
 * returns null when the value is missing, fails to parse, or (for coordinates) falls outside the
 * valid range. ParseURIParameters reads the pairs after the first "?" and URL-decodes each value,
 * while ToQueryString URL-encodes values but appends keys unchanged.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Drive.Utils
{
    public static class UriParamHelper
    {
        public static string GetString(this IDictionary<string, string> uriParams, string paramName)
        {
            string param = null;
            // Keys are looked up lower-cased, matching ParseQueryString, which lower-cases names.
            uriParams.TryGetValue(paramName.ToLower(), out param);
            // TryGetValue leaves param null for an absent key, so a missing parameter gives null
            // rather than throwing.
            return param;
        }

        public static double? GetDouble(this IDictionary<string, string> uriParams, string paramName)
        {
            var param = GetString(uriParams, paramName);
            double res = 0;
            if (param != null)
            {
                // Tries the invariant culture first, then the user's cultures, so "1.5" parses
                // everywhere and "1,5" parses where comma is the decimal mark.
                if (double.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out res) ||
                    double.TryParse(param, NumberStyles.Float, CultureInfo.CurrentCulture, out res) ||
                    double.TryParse(param, NumberStyles.Float, CultureInfo.CurrentUICulture, out res))
                {
                    return res;
                }
            }
            return null;
        }

        public static bool? GetBoolean(this IDictionary<string, string> uriParams, string paramName)
        {
            var param = GetString(uriParams, paramName);
            bool res;
            // bool.TryParse accepts only "true" or "false", in any letter case, so values such as
            // "1" or "yes" give null.
            if (param != null && bool.TryParse(param, out res))
            {
                return res;
            }
            return null;
        }

        public static GeoCoordinate GetCoordinate(this IDictionary<string, string> uriParams, string latitudeKey, string longitudeKey)
        {
            // Each key is parsed through GetDouble, so this overload gets the culture fallback,
            // unlike the single-key overload below.
            var lat = GetDouble(uriParams, latitudeKey);
            var lon = GetDouble(uriParams, longitudeKey);
            // Returns null unless both values parse and fall within ±90 latitude and ±180
            // longitude.
            if (lat != null && lon != null && lat.Value >= -90 && lat.Value <= 90 && lon.Value >= -180 && lon.Value <= 180)
            {
                var coord = new GeoCoordinate();
                coord.Latitude = lat.Value;
                coord.Longitude = lon.Value;
                return coord;
            }
            return null;
        }

        /// <summary>
        /// Expects "lat,lon" with exactly one comma, invariant culture only. Comma-decimal numbers
        /// therefore give null.
        /// </summary>
        public static GeoCoordinate GetCoordinate(this IDictionary<string, string> uriParams, string latlonKey)
        {
            const char separator = ',';
            var str = GetString(uriParams, latlonKey);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            // "52.5,13.4" splits into two words, while "52,5,13,4" gives four words and so returns
            // null.
            var words = str.Split(separator);
            if (words.Length != 2)
            {
                return null;
            }
            double latitude;
            if (!double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude))
            {
                return null;
            }
            double longitude;
            if (!double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                return null;
            }
            // The bounds are inclusive, so a latitude of exactly 90 or a longitude of exactly -180
            // is accepted.
            if (latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180)
            {
                return new GeoCoordinate(latitude, longitude);
            }
            return null;
        }

        public static string ToQueryString(this IDictionary<string, string> queryParameters)
        {
            var qs = new StringBuilder();
            foreach (var param in queryParameters)
            {
                // For example, {"view":"preview","a":"x y"} gives "?view=preview&a=x+y", with
                // pairs in the dictionary's enumeration order.
                qs.Append("&");
                qs.Append(param.Key);
                qs.Append("=");
                qs.Append(HttpUtility.UrlEncode(param.Value));
            }
            if (qs.Length > 0)
            {
                // Turns the leading "&" into "?". An empty dictionary gives an empty string.
                qs.Replace('&', '?', 0, 1);
            }
            return qs.ToString();
        }

        public static IDictionary<string, string> ParseURIParameters(string decodedURI)
        {
            var nonEscapedParameters = ParseQueryString(decodedURI);
            var parameters = new Dictionary<string, string>();
            // The keys come from a dictionary, so they are already unique and Add cannot throw
            // here. Only values are decoded, and keys stay as parsed.
            foreach (var item in nonEscapedParameters)
            {
                parameters.Add(item.Key, HttpUtility.UrlDecode(item.Value));
            }
            return parameters;
        }

        private static IDictionary<string, string> ParseQueryString(string queryString)
        {
            var d = new Dictionary<string, string>();
            // Only pairs after the first "?" are captured. Parsing stops at a pair without "=". A
            // repeated name makes Add throw.
            const string pattern = @"\?(?<nv>(?<n>[^=]*)=(?<v>[^&]*)[&]?)*";
            // If the string has no "?", the match fails, no captures are recorded, and the result
            // is empty. For "?a=1&B=2", the captures are n=a with v=1 and n=B with v=2. A pair
            // such as "?=x" yields an empty key.
            var r = new Regex(pattern, RegexOptions.ExplicitCapture);
            var m = r.Match(queryString);
            // Each repetition of the nv group captures exactly one n and one v, so the two capture
            // lists line up by index.
            for (int i = 0; i < m.Groups["nv"].Captures.Count; i++)
            {
                d.Add(m.Groups["n"].Captures[i].Value.ToLower(), m.Groups["v"].Captures[i].Value);
            }
            return d;
        }
    }
}
