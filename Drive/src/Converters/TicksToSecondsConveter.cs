/*
 * Converts a long tick count to seconds as a double (25,000,000 ticks give 2.5) and parses an
 * integer string of seconds back into ticks.
 */
using System;
using System.Windows.Data;

namespace Drive.Converters
{
    public class TicksToSecondsConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ticks = (long)value;

            return TimeSpan.FromTicks(ticks).TotalSeconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var seconds = int.Parse(value as string);

            return TimeSpan.FromSeconds(seconds).Ticks;
        }
    }
}
