using System;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

using CydeNo.Annotations;
using CydeNo.OneWorld;
using CydeNo.Search;
using CydeNo.DeviceAPI;
using CydeNo.UIComponents.Controls;
using CydeNo.UIProcess.Commands;
using System.Diagnostics.CodeAnalysis;
using CydeNo.DeviceAPI.NetworkInformation;
using ScbeLib;
using System.Windows.Data;
using CydeNo.i18n;

namespace CydeNo.UIProcess.Converters
{
    /// <summary>
    /// Converter to display date as month and year if greater than or equal to a month, or
    /// the number of days or hours since the given date.
    /// </summary>
    public class DateToAgeConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values, including DateTime objects, give an empty string.
            string date = value as string;
            if (date != null)
            {
                DateTime compareDate;
                try
                {
                    // Parsed with the invariant culture so stored date strings read the same on
                    // any phone language; unparsable text gives an empty string instead of an
                    // exception.
                    compareDate = DateTime.Parse(date, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return string.Empty;
                }

                // Measured against local time; a date in the future gives a negative span and
                // lands in the hours branch.
                var ageSpan = DateTime.Now - compareDate;

                // hours
                if (ageSpan.TotalDays < 1)
                {
                    // Example: 5 h 40 min ago rounds to "6"; 23 h 50 min gives "24" because it is
                    // still under one day.
                    return LocalizedResourceStrings.PLACE_PIVOT_REVIEWS_HOURS_AGO.Template(Math.Round(ageSpan.TotalHours).ToString(CultureInfo.InvariantCulture));
                }

                // days
                if (ageSpan.TotalDays < 31)
                {
                    // Example: 2.6 days rounds to "3"; 30.6 days shows "31".
                    return LocalizedResourceStrings.PLACE_PIVOT_REVIEWS_DAYS_AGO_TEMPLATE.Template(Math.Round(ageSpan.TotalDays).ToString(CultureInfo.InvariantCulture));
                }

                // Month and year
                return compareDate.ToString("y");
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// This method is not used, always returns null.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
