// --------------------------------------------------------------------------
// <summary>
//   Helper class for launching after search and route tasks, if provided.
// </summary>
// --------------------------------------------------------------------------

namespace CydeNo.UIComponents.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Globalization;

    /// <summary>
    /// These collection of methods detect how the app was lauched 
    /// and what will be the after launch task
    /// </summary>
    public class TaskLauncher
    {
        /// <summary>
        /// Checks the launch tasks for available URI arguments and
		/// launches the desired tasks accordingly.
        /// </summary>
        /// <param name="queryString">queryString parameter containing possible arguments</param>
        /// <param name="startSearchTask">function to call for launching search</param>
        /// <param name="startRouteTask">function to call for launching routing</param>
        public static void CheckForTaskLauncher(IDictionary<string, string> queryString, Action<GeoCoordinate, string, double?> startSearchTask, Action<GeoCoordinate, GeoCoordinate, string, string> startRouteTask)
        {
            // Keys are built by joining a dotted prefix with a field name, so "Center." +
            // "Latitude" looks up "Center.Latitude".
            const string sMode = "Mode";
            const string center = "Center.";
            const string sLatitude = "Latitude";
            const string sLongitude = "Longitude";
            const string sZoomlevel = "ZoomLevel";
            const string start = "Start.";
            const string end = "End.";
            const string title = "Title";
            const string queryPara = "QueryString";

            // Every value starts as null, so any argument missing from the query string reaches
            // the chosen callback as null rather than as a default.
            string mode = null;
            string startTitle = null;
            string endTitle = null;
            string query = null;
            double? zoomLevel = default(double?);
            GeoCoordinate center1 = null;
            GeoCoordinate start1 = null;
            GeoCoordinate end1 = null;
            
            // The try also covers the callbacks, so exceptions thrown inside startSearchTask or
            // startRouteTask are wrapped as well.
            try
            {
                // With a null dictionary nothing is read, mode stays null and neither callback
                // runs.
                if (queryString != null)
                {
                    if (queryString.ContainsKey(sMode)) mode = queryString[sMode];
                    // A coordinate is built only when both latitude and longitude are present; one
                    // half alone leaves center1 null.
                    if (queryString.ContainsKey(center + sLatitude) && queryString.ContainsKey(center + sLongitude))
                    {
                        // The invariant culture makes "47.5" parse with a dot whatever the phone's
                        // locale; text that is not a number throws, and GeoCoordinate throws for a
                        // latitude outside -90 to 90.
                        center1 = new GeoCoordinate(
                            double.Parse(queryString[center + sLatitude], CultureInfo.InvariantCulture),
                            double.Parse(queryString[center + sLongitude], CultureInfo.InvariantCulture));
                    }

                    // Without a ZoomLevel key, zoomLevel stays null and the search callback gets
                    // no zoom.
                    if (queryString.ContainsKey(sZoomlevel)) zoomLevel = double.Parse(queryString[sZoomlevel], CultureInfo.InvariantCulture);
                    if (queryString.ContainsKey(start + sLatitude) && queryString.ContainsKey(start + sLongitude))
                    {
                        start1 = new GeoCoordinate(
                            double.Parse(queryString[start + sLatitude], CultureInfo.InvariantCulture),
                            double.Parse(queryString[start + sLongitude], CultureInfo.InvariantCulture));
                    }

                    if (queryString.ContainsKey(end + sLatitude) && queryString.ContainsKey(end + sLongitude))
                    {
                        end1 = new GeoCoordinate(
                            double.Parse(queryString[end + sLatitude], CultureInfo.InvariantCulture),
                            double.Parse(queryString[end + sLongitude], CultureInfo.InvariantCulture));
                    }

                    // Titles are copied as given, with no check for empty text.
                    if (queryString.ContainsKey(start + title)) startTitle = queryString[start + title];
                    if (queryString.ContainsKey(end + title)) endTitle = queryString[end + title];
                    if (queryString.ContainsKey(queryPara)) query = queryString[queryPara];
                }

                // Mode must match "Search" or "Directions" exactly, case included; any other value
                // launches nothing.
                if (mode != null)
                {
                    switch (mode)
                    {
                        case "Search":
                            // The search runs even when center1 or query is null, so the callback
                            // must accept nulls.
                            startSearchTask(center1, query, zoomLevel);
                            break;

                        case "Directions":
                            // The route may be started with a null start or end coordinate if
                            // either pair was incomplete.
                            startRouteTask(start1, end1, startTitle, endTitle);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure leaves as InvalidOperationException with the original message and
                // inner exception, so callers need catch only that type.
                throw new InvalidOperationException(e.Message, e);
            }
        }
    }
}
