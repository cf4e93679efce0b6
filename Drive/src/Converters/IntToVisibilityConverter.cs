/*
 * Shows an element for any nonzero integer and hides it for zero or for text that isn't an
 * integer; converting back gives 0 for Collapsed and 1 otherwise.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace Drive.Converters
{
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int intValue;

            // The value's text is parsed, so the string "3" also shows.
            if (int.TryParse(value.ToString(), out intValue) && (intValue != 0))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = (Visibility)value;

            return visibility == Visibility.Collapsed ? 0 : 1;
        }
    }
}
