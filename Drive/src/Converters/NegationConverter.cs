/*
 * Data-binding converter that flips the sign of a double in both directions and turns a null value
 * into 0.0. Any other non-double value fails the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Drive.Converters
{
    public class NegationConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? 0.0 : -(double)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? 0.0 : -(double)value;
        }

        #endregion
    }
}
