/*
 * Maps a bool binding value to Visible or Collapsed; the string parameter "reversed" inverts the
 * mapping, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Drive.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool boolValue = (bool)value, reversed;

            if (parameter != null && parameter is string)
            {
                string paramValue = parameter as string;

                // Only the exact, case-sensitive text "reversed" inverts the result.
                reversed = !String.IsNullOrEmpty(paramValue) && (paramValue == "reversed");
            }
            else
            {
                reversed = false;
            }

            // XOR: true gives Visible, true with "reversed" gives Collapsed, and false with
            // "reversed" gives Visible.
            return boolValue ^ reversed ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Drive.Converters.BoolToVisibilityConvertor.ConvertBack");
        }
    }
}
