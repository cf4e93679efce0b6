namespace Drive.Controls.Toolkit.Primitives
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A time split into the parts a time picker shows, in the current culture's clock
    /// (12 or 24 hours).
    /// </summary>
    public class DateTimeWrapper
    {
        public DateTimeWrapper(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; private set; }

        /// <summary>
        /// The hour: 0 to 23 with a 24-hour clock, 1 to 12 otherwise.
        /// </summary>
        public string HourNumber
        {
            get { return DateTime.ToString(CurrentCultureUsesTwentyFourHourClock() ? "%H" : "%h", CultureInfo.CurrentCulture); }
        }

        public string MinuteNumber
        {
            get { return DateTime.ToString("mm", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// The AM/PM designator; empty with a 24-hour clock.
        /// </summary>
        public string AmPmString
        {
            get { return CurrentCultureUsesTwentyFourHourClock() ? string.Empty : DateTime.ToString("tt", CultureInfo.CurrentCulture); }
        }

        public static bool CurrentCultureUsesTwentyFourHourClock()
        {
            return !CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Contains("t");
        }
    }
}
