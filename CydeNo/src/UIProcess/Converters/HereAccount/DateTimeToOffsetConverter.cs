/*
 * Turns a DateTimeOffset into a UTC DateTime for binding, and back again.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CydeNo.UIProcess.Converters.HereAccount
{
    public class DateTimeToOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = (DateTimeOffset)value;
            // A year below 1000, such as DateTimeOffset.MinValue in year 1, is shown as the
            // current local time instead.
            return date.Year < 1000 ? DateTime.Now : ((DateTimeOffset)value).UtcDateTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a DateTime converts back to null.
            var datetime = value as DateTime?;
            if (datetime != null)
            {
                return new DateTimeOffset(datetime.Value);
            }
            return null;
        }
    }
}
