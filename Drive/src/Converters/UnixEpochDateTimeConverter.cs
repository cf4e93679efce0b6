using System;
using System.Globalization;
using System.Windows.Data;

namespace Drive.Converters
{
    public class UnixEpochDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Unix epoch is January 1, 1970
        /// </summary>
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            double seconds;

            // Anything not parsable as a number is passed through unchanged, so bound text still
            // shows.
            if (!double.TryParse(value.ToString(), out seconds))
            {
                return value;
            }

            var unixDate = UnixEpoch.AddSeconds(seconds);

            // For example 86400 gives midnight UTC on 2 January 1970, converted to the device time
            // zone unless the parameter is "utc" in any case.
            return ShouldDisplayUtc(parameter)
                ? unixDate
                : unixDate.ToLocalTime();
        }

        private static bool ShouldDisplayUtc(object parameter)
        {
            return parameter != null
                && parameter.ToString().Equals("utc", StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                // we are lenient here
                return value;
            }

            var dateTime = (DateTime)value;

            // The value is taken as UTC when the parameter is "utc", otherwise as device time, and
            // is brought to UTC before the seconds are counted.
            var utcDateTime = ShouldDisplayUtc(parameter)
                ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
                : dateTime.ToUniversalTime();
            return (utcDateTime - UnixEpoch).TotalSeconds;
        }
    }
}
