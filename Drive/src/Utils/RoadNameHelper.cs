/*
 * Shortens German motorway junction terms to their abbreviations and joins a route number and a
 * road name into one label, dropping the route when the road name already contains it.
 */
namespace Drive.Utils
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class RoadNameHelper
    {
        private static readonly Dictionary<string, string> ReplaceDict = new Dictionary<string, string>
            {
                { "Anschlussstelle", "AS" },
                { "Autobahnkreuz", "AK" },
                { "Autobahndreieck", "AD" },
                { "Autobahnzubringer", "AZB" }
            };

        public static string ConvertRoadName(string originalRoadName)
        {
            string roadName = originalRoadName;
            if (string.IsNullOrEmpty(roadName))
            {
                return roadName;
            }

            foreach (string key in ReplaceDict.Keys)
            {
                // Each key is used as a case-insensitive regex pattern and replaced wherever it
                // appears, even inside a longer word: "Autobahnkreuz Köln-Ost" becomes "AK
                // Köln-Ost".
                if (Regex.IsMatch(roadName, key, RegexOptions.IgnoreCase))
                {
                    roadName = Regex.Replace(roadName, key, ReplaceDict[key], RegexOptions.IgnoreCase);
                }
            }

            return roadName;
        }

        private const string CombinationFormat = "{0}{1}{2}";
        private const string Separator = " / ";

        public static string GetCombinedRouteAndRoadName(string routeName, string roadName)
        {
            if (string.IsNullOrEmpty(routeName) && string.IsNullOrEmpty(roadName))
            {
                return string.Empty;
            }

            string combinedName;

            bool routeAndRoadAreSet = !string.IsNullOrEmpty(routeName) && !string.IsNullOrEmpty(roadName);
            string separator = routeAndRoadAreSet ? Separator : string.Empty;
            // Contains is case-sensitive here. Route "A3" with road "A3 Frankfurt" gives "A3
            // Frankfurt", and with road "Mainzer Straße" gives "A3 / Mainzer Straße". When only
            // one is set, that one is returned alone.
            bool roadRedundact = routeAndRoadAreSet && (routeName == roadName || roadName.Contains(routeName));

            if (!roadRedundact)
            {
                combinedName = string.Format(CombinationFormat, routeName, separator, roadName);
            }
            else
            {
                combinedName = roadName;
            }

            return combinedName;
        }
    }
}
