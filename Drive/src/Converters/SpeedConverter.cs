/*
 * Shows a uint speed as readable text in the units the app settings choose, and reads text back by
 * taking its first run of digits as a uint.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Drive.Services.Interfaces;

namespace Drive.Converters
{
    /// <summary>
    /// Converter from uint speed value to a readable speed measure.
    /// </summary>
    public class SpeedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Settings are read on every call, so a change of units applies at the next
            // conversion.
            IAppSettingsService appSettings = ApplicationContext.Services.AppSettings;

            var num = (uint)value;
            return Drive.Utils.MeasureHelper.GetReadableSpeedMeasure(num, appSettings.IsMetric);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var str = value.ToString();
            var regex = new Regex(@"\d+");

            // Text with no digits gives an empty string, and digits too large for a uint give
            // null; "50 km/h" gives 50.
            if (!regex.IsMatch(str))
            {
                return string.Empty;
            }

            uint result;

            if (uint.TryParse(regex.Match(str).Value, out result))
            {
                return result;
            }

            return null;
        }
    }
}
