using System;
using System.Globalization;
using Drive.Common.Assets.i18n;
using Drive.Entities;

namespace Drive.Utils
{
    /// <summary>
    /// Formats durations given in seconds: "45" s, "12" min, or "1:05" h.
    /// </summary>
    public static class TimeHelper
    {
        /// <summary>
        /// Under a minute shows seconds unless <paramref name="minutesOnly"/>; under an hour whole
        /// minutes; from an hour on "h:mm" hours. Negative durations count as zero.
        /// </summary>
        public static GenericMeasure GetReadableMeasure(double seconds, bool minutesOnly)
        {
            int totalSeconds = (int)Math.Round(Math.Max(seconds, 0));
            if (totalSeconds < 60 && !minutesOnly)
            {
                return new GenericMeasure { Value = totalSeconds.ToString(CultureInfo.CurrentCulture), Unit = StringResources.wp7_drive_unit_second };
            }

            int totalMinutes = (int)Math.Round(totalSeconds / 60.0);
            if (totalMinutes < 60)
            {
                return new GenericMeasure { Value = totalMinutes.ToString(CultureInfo.CurrentCulture), Unit = StringResources.wp7_drive_unit_minute };
            }

            return new GenericMeasure
            {
                Value = string.Format(CultureInfo.CurrentCulture, "{0}:{1:00}", totalMinutes / 60, totalMinutes % 60),
                Unit = StringResources.wp7_drive_unit_hour
            };
        }

        /// <summary>
        /// Value and unit joined, as GetReadableDistance does.
        /// </summary>
        public static string GetReadableTimeString(double seconds, bool minutesOnly)
        {
            GenericMeasure measure = GetReadableMeasure(seconds, minutesOnly);
            return measure.Value + measure.Unit;
        }
    }
}
