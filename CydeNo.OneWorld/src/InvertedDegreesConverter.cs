/*
 * Converts a heading in degrees to 360 minus that heading, so 90 becomes 270; the value must be a
 * boxed double, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CydeNo.OneWorld
{
    internal class InvertedDegreesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 360 - ((double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // not implemented
            return null;
        }
    }
}
