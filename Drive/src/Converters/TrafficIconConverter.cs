/*
 * Identifies a traffic incident's category and severity from its icon and turns them into
 * localized text or a color. The icon is rendered small and its bytes are hashed, and the hash is
 * looked up in a fixed table. The resulting tuple feeds CategoryToString, SeverityToString and
 * SeverityToColor. Convert chains these steps to give a category name to bindings, and the public
 * methods can also be called directly. An icon with an unknown hash falls back to the generic
 * "other" name and to empty severity text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Drive.Common.Assets.i18n;
using Nokia.CALTATO;
using Drive.Entities;
using Drive.FrameworkExtensions;

namespace Drive.Converters
{
    public class TrafficIconConverter : IValueConverter
    {
        /// <summary>
        /// HashCode of the traffic incident icons --> Incident category + severity mapping
        /// </summary>
        private readonly Dictionary<int, CategorySeverityTuple> trafficIncidentHashes = new Dictionary<int, CategorySeverityTuple>()
        {
            // Icons by category and severity 
            { -97406223, new CategorySeverityTuple(TrafficIncidentCategory.Other      , TrafficIncidentSeverity.Normal   ) },
            { 562247855, new CategorySeverityTuple(TrafficIncidentCategory.Other      , TrafficIncidentSeverity.High     ) },
            { -1176454738, new CategorySeverityTuple(TrafficIncidentCategory.Roadworks  , TrafficIncidentSeverity.High     ) },
            { 1003765407, new CategorySeverityTuple(TrafficIncidentCategory.Accident   , TrafficIncidentSeverity.High     ) },
            { -1428229402, new CategorySeverityTuple(TrafficIncidentCategory.Congestion , TrafficIncidentSeverity.High     ) },
            { 2132180379, new CategorySeverityTuple(TrafficIncidentCategory.Other      , TrafficIncidentSeverity.VeryHigh ) },
            { 1212920701, new CategorySeverityTuple(TrafficIncidentCategory.Roadworks  , TrafficIncidentSeverity.VeryHigh ) },
            { -310131486, new CategorySeverityTuple(TrafficIncidentCategory.Accident   , TrafficIncidentSeverity.VeryHigh ) },
            { 519758305, new CategorySeverityTuple(TrafficIncidentCategory.Congestion , TrafficIncidentSeverity.VeryHigh ) },
            { 686126469, new CategorySeverityTuple(TrafficIncidentCategory.Other      , TrafficIncidentSeverity.Blocking ) },
            { -748270321, new CategorySeverityTuple(TrafficIncidentCategory.Roadworks  , TrafficIncidentSeverity.Blocking ) },
            { -1730403484, new CategorySeverityTuple(TrafficIncidentCategory.Accident   , TrafficIncidentSeverity.Blocking ) },
            { 2122146466, new CategorySeverityTuple(TrafficIncidentCategory.Congestion , TrafficIncidentSeverity.Blocking ) },
            { 1507292028, new CategorySeverityTuple(TrafficIncidentCategory.Closure    , TrafficIncidentSeverity.Blocking ) },
        };

        /// <summary>
        /// Every category in the hash table has a name here; CategoryToString still falls back to
        /// the "other" text for any category missing from this table.
        /// </summary>
        private readonly Dictionary<TrafficIncidentCategory, string> trafficIncidentCategoryNames = new Dictionary<TrafficIncidentCategory, string>()
        {
            { TrafficIncidentCategory.Accident  , StringResources.wp_drive_traffic_incident_accident_e0t }, 
            { TrafficIncidentCategory.Closure   , StringResources.wp_drive_traffic_incident_closure_e0v}, 
            { TrafficIncidentCategory.Congestion, StringResources.wp_drive_traffic_incident_congestion_e0u }, 
            { TrafficIncidentCategory.Other     , StringResources.wp_drive_traffic_incident_other_e0w}, 
            { TrafficIncidentCategory.Roadworks , StringResources.wp_drive_traffic_incident_roadworks_e0s }
        };

        /// <summary>
        /// Normal has no entry, so SeverityToString gives empty text for it, as it does for any
        /// severity not listed here.
        /// </summary>
        private readonly Dictionary<TrafficIncidentSeverity, string> trafficIncidentSeverityNames = new Dictionary<TrafficIncidentSeverity, string>()
        {
            { TrafficIncidentSeverity.High,      StringResources.wp_drive_traffic_incident_severity_moderate_e13 }, 
            { TrafficIncidentSeverity.VeryHigh,  StringResources.wp_drive_traffic_incident_severity_heavy_e12 }, 
            { TrafficIncidentSeverity.Blocking , StringResources.wp_drive_traffic_incident_severity_blocking_e17 }
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that isn't an icon becomes null, travels on as a null tuple and yields the
            // "other" category name.
            var icon = value as IIcon;

            var categorySeverity = IconToCategorySeverity(icon);
            return CategoryToString(categorySeverity);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns CategorySeverityTuple based on the icon
        /// </summary>
        /// <returns>CategorySeverityTuple or null if no hashcode matches the row in the Dictionary.</returns>
        public CategorySeverityTuple IconToCategorySeverity(IIcon icon)
        {
            if (icon == null) return null;

            // The hash is taken of the bytes produced after this size is set, so the table's keys
            // depend both on this size and on BitmapHelper.ComputeHash.
            icon.PreferredSvgBufferSize = new Windows.Foundation.Size(5, 5);

            var pngIcon = icon.BitmapSource();
            var hashcode = BitmapHelper.ComputeHash(pngIcon);

            var categorySeverity = IconHashToCategorySeverity(hashcode);

            return categorySeverity;
        }

        /// <summary>
        /// High and VeryHigh get their own hex colors; every other severity, Normal and Blocking
        /// included, gets the light default.
        /// </summary>
        public string SeverityToColor(TrafficIncidentSeverity severity)
        {
            switch (severity)
            {
                case TrafficIncidentSeverity.High:
                    return "#ffa100"; // orange
                case TrafficIncidentSeverity.VeryHigh:
                    return "#df393c"; // red
                default:
                    return "#f5f5f5";
            }
        }

        private CategorySeverityTuple IconHashToCategorySeverity(int hashcode)
        {
            // An unknown hash gives null instead of throwing; CategoryToString turns null into the
            // "other" name and SeverityToString into empty text.
            if (!trafficIncidentHashes.ContainsKey(hashcode))
            {
                return null;
            }

            return trafficIncidentHashes[hashcode];
        }

        public string CategoryToString(CategorySeverityTuple categorySeverity)
        {
            // Falls back to the "other" text for a null tuple and for a category with no entry in
            // the names table.
            return (categorySeverity != null) && (trafficIncidentCategoryNames.ContainsKey(categorySeverity.Category))
                   ? trafficIncidentCategoryNames[categorySeverity.Category]
                   : StringResources.wp_drive_traffic_incident_other_e0w;
        }

        public string SeverityToString(CategorySeverityTuple categorySeverity)
        {
            // A null tuple, for example from an unrecognized icon, gives empty text.
            if (categorySeverity == null)
            {
                return string.Empty;
            }

            return SeverityToString(categorySeverity.Severity);
        }

        public string SeverityToString(TrafficIncidentSeverity severity)
        {
            return (trafficIncidentSeverityNames.ContainsKey(severity))
                   ? trafficIncidentSeverityNames[severity]
                   : string.Empty;
        }
    }
}
