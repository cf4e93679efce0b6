/*
 * Builds short clock-time format strings from the current culture's long time pattern and uses
 * them to turn DateTime values into compact strings or value/unit measures. CommonShortFormat
 * drops the seconds field. ShortTimeFormat and ShortestTimeFormat are derived from it, and all
 * three are computed on first read and then cached in static fields, so a later culture change is
 * not picked up. A missing time becomes "--:--".
 */
using System;
using System.Windows;
using Drive.Entities;

namespace Drive.Utils
{
    public class TimeFormatter
    {
        private const string UNKNOWN_READABLE_TIME = "--:--";

        private static string shortTimeFormat;

        public static string ShortTimeFormat
        {
            get
            {
                if (shortTimeFormat == null)
                {
                    // Collapses " tt" to a single "t", so only the first character of the AM/PM
                    // designator is shown: "h:mm tt" becomes "h:mmt".
                    shortTimeFormat = CommonShortFormat.Replace(" tt", "t");
                }
                return shortTimeFormat;
            }
        }

        private static string shortestTimeFormat;

        private static string commonShortFormat;

        /// <summary>
        /// Removes three characters starting one before "ss", which takes out the separator and the
        /// seconds together. Example: "h:mm:ss tt" has "ss" at index 5, so removing from index 4
        /// gives "h:mm tt".
        /// </summary>
        private static string CommonShortFormat
        {
            get
            {
                if (commonShortFormat == null)
                {
                    var timeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                    var secondsSubstring = timeFormat.IndexOf("ss");
                    if (secondsSubstring != -1)
                    {
                        timeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Remove(secondsSubstring - 1, 3);
                    }
                    commonShortFormat = timeFormat;
                }
                return commonShortFormat;
            }
        }

        public static string ShortestTimeFormat
        {
            get
            {
                if (shortestTimeFormat == null)
                {
                    // Strips every "t", leaving only the clock digits: "h:mmt" becomes "h:mm".
                    shortestTimeFormat = ShortTimeFormat.Replace("t", "");
                }
                return shortestTimeFormat;
            }
        }

        public static string FormatShortString(DateTime date)
        {
            // Removes spaces instead of designator characters, so "h:mm tt" becomes "h:mmtt" and
            // 15:05 prints as "3:05pm" after lowercasing.
            var format = CommonShortFormat.Replace(" ", "");
            return date.ToString(format).ToLower();
        }

        public static string FormatShortString(DateTime? date)
        {
            return date.HasValue ? FormatShortString(date.Value) : UNKNOWN_READABLE_TIME;
        }

        /// <summary>
        /// Returns a friendly time string from a time
        /// </summary>
        /// <param name="date">The time as a DateTime</param>
        /// <returns>A string representanting the time value and metric (not distinguished by a formatting parameter)</returns>
        public static String GetReadableTimeString(DateTime? date)
        {
            var value = GetReadableTimeMeasure(date);
            return string.Format("{0}{1}", value.Value, value.Unit);
        }

        public static GenericMeasure GetReadableTimeMeasure(DateTime? date)
        {
            var measure = new GenericMeasure { Value = UNKNOWN_READABLE_TIME, Unit = string.Empty };
            if (date.HasValue)
            {
                // 24-hour mode is decided by the formatting culture (CurrentCulture), while the
                // Chinese branch checks the UI culture. Example: 15:05 under en-US gives Value
                // "3:05" and Unit "p"; under zh-CN UI it gives Unit "p" from the hour test.
                var is24H = !System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Contains("t");
                var isChinese = System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN";
                var timeOfDay = !is24H ? (isChinese ? (date.Value.Hour < 12 ? "a" : "p") : date.Value.ToString("%t").ToLower()) : "";

                measure.Value = date.Value.ToString(ShortestTimeFormat);
                measure.Unit = timeOfDay;
            }
            return measure; 
        }
    }
}
