/*
 * Formats a DateTime as an English phrase such as "last updated 5 minutes ago", measured against
 * the local clock. Null stays null, and a value that isn't a DateTime passes through as its text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Drive.Converters
{
    public class RelativeTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (!(value is DateTime))
            {
                return value.ToString();
            }

            var time = (DateTime)value;

            return "last updated " + Convert(time);
        }

        private static string Convert(DateTime dt)
        {
            // Raw ticks are subtracted, so DateTime.Kind is ignored; a future time gives a
            // negative span and "not yet".
            var ts = new TimeSpan(DateTime.Now.Ticks - dt.Ticks);
            double delta = ts.TotalSeconds;

            if (delta < 0)
            {
                return "not yet";

            }

            if (delta < 60)
            {
                return ts.Seconds == 1 ? "one second ago" : ts.Seconds + " seconds ago";
            }

            if (delta < 120)
            {
                return "a minute ago";

            }

            // From 2 up to 45 minutes the whole minutes are shown; for example, 600 seconds gives
            // "10 minutes ago".
            if (delta < 2700)
            {
                return ts.Minutes + " minutes ago";

            }

            if (delta < 5400)
            {
                return "about an hour ago";

            }

            if (delta < 86400)
            {
                return ts.Hours + " hours ago";
            }

            if (delta < 172800)
            {
                return "yesterday";
            }

            if (delta < 2592000)
            {
                return ts.Days + " days ago";

            }

            // Months are whole 30-day blocks: 75 days gives "2 months ago", and 30 to 59 days
            // gives "one month ago".
            if (delta < 31104000)
            {
                int months = (int)Math.Floor((double)ts.Days / 30);

                return months > 1 ? months + " months ago" : "one month ago";
            }

            // From 360 days on, years are whole 365-day blocks, so 360 to 729 days read as "one
            // year ago".
            int years = (int)Math.Floor((double)ts.Days / 365);

            return years > 1 ? years + " years ago" : "one year ago";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("the converted should be used only with a one way binding");
        }
    }
}
