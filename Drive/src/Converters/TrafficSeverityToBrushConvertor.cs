/*
 * Picks a brush from application resources by traffic severity. High and VeryHigh each get their
 * own brush, and every other severity gets a normal brush, with a separate normal variant when the
 * parameter is "subtitle".
 */
using System;
using System.Windows.Data;
using Drive.Entities;
using Drive.FrameworkExtensions;
using System.Windows.Media;

namespace Drive.Converters
{
    public class TrafficSeverityToBrushConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly, so the binding must supply a TrafficIncidentSeverity.
            var severity = (TrafficIncidentSeverity)value;
            var param = parameter as string;

            bool isSubtitle = (!string.IsNullOrEmpty(param) && (param == "subtitle"));
            string brushKey;

            if (severity == TrafficIncidentSeverity.High)
            {
                brushKey = "UI_DIRECTIONS_TRAFFIC_HIGH_BRUSH";
            }
            else if (severity == TrafficIncidentSeverity.VeryHigh)
            {
                brushKey = "UI_DIRECTIONS_TRAFFIC_VERYHIGH_BRUSH";
            }
            else if (isSubtitle)
            {
                // The "subtitle" parameter matters only in the normal case; High and VeryHigh use
                // the same brush either way.
                brushKey = "UI_DIRECTIONS_TRAFFIC_NORMAL_SUBTITLE_BRUSH";
            }
            else
            {
                brushKey = "UI_DIRECTIONS_TRAFFIC_NORMAL_BRUSH";
            }

            return AppResources.Get<SolidColorBrush>(brushKey);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
