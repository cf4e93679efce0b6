/*
 * One-way data-binding converter that unboxes the bound value as a double and passes it to
 * TimeHelper.GetReadableTimeString with true as the second argument. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Drive.Utils;

namespace Drive.Converters
{
    public class TimeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeHelper.GetReadableTimeString((double)value, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
