/*
 * Turns raw navigation values into display text: speeds in metres per second become rounded km/h
 * or mph strings, speed limits snap to steps of five, and seconds to arrival become a clock time,
 * with a date once a full day is left. Distance and duration values go to DistanceHelper and
 * TimeHelper. The 24-hour check, the zh-CN check and the day-crossing format are worked out on
 * first use and kept in static fields that nothing here resets, so later culture changes are not
 * picked up.
 */
namespace Drive.Utils
{
    using Drive.Common.Assets.i18n;
    using System;
    using System.Globalization;
    using Drive.Entities;
    
    public class MeasureHelper
    {
        // speed conversion rates
        public const double UNIT_MPS_TO_KPH = 3.6;   // [m/s] -> [km/h]
        public const double UNIT_MPS_TO_MPH = 2.23693629;   // [m/s] -> [mp/h]

        // speed IDs
        public  static string UNIT_MILESPERHOUR = StringResources.wp7_drive_unit_milesperhour;
        /// <summary>
        /// These are static fields rather than constants because they are read from the localized
        /// string resources when the type is initialized.
        /// </summary>
        public  static string UNIT_KILOMETERSPERHOUR = StringResources.wp7_drive_unit_kilometersperhour;
        public const string SPEED_NOT_AVAILABLE = "-";

        private const int SPEED_LIMIT_RESOLUTION = 5;

        private static bool? is24hTimeFormat;

        private static bool? isChina;

        private static string timeOfArrivalPlus1DayContentSelectorFormat;
        
        public static string GetReadableSpeed(double speed, bool useMetricUnits)
        {
            GenericMeasure speedMeasure = MeasureHelper.GetReadableSpeedMeasure(speed, useMetricUnits);
            // Value and unit are joined with no space between them.
            return speedMeasure.Value +speedMeasure.Unit;
        }

        public static GenericMeasure GetReadableSpeedMeasure(double speed, bool useMetricUnits)
        {
            GenericMeasure speedMeasure = new GenericMeasure();
            
            //speed ->kph/mpal
            double convertedSpeed;
            if(useMetricUnits){
                //speed ->kph
                convertedSpeed = speed * UNIT_MPS_TO_KPH;
                speedMeasure.Unit = UNIT_KILOMETERSPERHOUR; 
            } else{
                //speed ->mpal
                convertedSpeed = speed * UNIT_MPS_TO_MPH;
                speedMeasure.Unit = UNIT_MILESPERHOUR; 
            }
            // round value
            convertedSpeed = Math.Round(convertedSpeed, 0);

            // Any negative input means no speed is known, but the unit is still filled in, so the
            // caller gets the dash followed by the unit.
            speedMeasure.Value = speed >=0 ? convertedSpeed.ToString() : SPEED_NOT_AVAILABLE;

            return speedMeasure;
        }

        public static double GetRoundedSpeedLimit(double speedLimit, bool useMetricUnits)
        {
            if(speedLimit >= 0)
            {
                double conversionRate = useMetricUnits ? MeasureHelper.UNIT_MPS_TO_KPH : MeasureHelper.UNIT_MPS_TO_MPH;
                
                //speed ->kph/mpal
                double convertedSpeed = speedLimit * conversionRate;
                // Divides by the step, rounds, then multiplies back. In metric, 13.9 m/s is 50.04
                // km/h, which is 10.008 steps, rounds to 10 and gives 50. In imperial it is about
                // 31.09 mph, which is 6.22 steps and gives 30.
                int roundedSpeed = ((int) Math.Round(convertedSpeed/(double) SPEED_LIMIT_RESOLUTION))*SPEED_LIMIT_RESOLUTION;
                
                return roundedSpeed;
            }
            // Negative limits mean unknown and are returned unchanged and unconverted.
            return speedLimit;
        }
        public static string GetReadableSpeedLimit(double speedLimit, bool useMetricUnits)
        {
            return speedLimit < 0 ? SPEED_NOT_AVAILABLE : GetRoundedSpeedLimit(speedLimit, useMetricUnits).ToString();
        }
        #region new time formats

        public static GenericMeasure GetReadableElapsedDistance(int elapsedDistance, UnitSystem unitSystem)
        {
            return DistanceHelper.GetReadableDistanceMeasure(elapsedDistance, unitSystem, 0);
        }

        public static GenericMeasure GetReadableElapsedTime(int elapsedTime)
        {
            return TimeHelper.GetReadableMeasure(elapsedTime, false);
        }

        public static GenericMeasure GetReadableDistanceToDestination(int distanceToDestination, UnitSystem unitSystem)
        {
            return DistanceHelper.GetReadableDistanceMeasure(distanceToDestination, unitSystem, 0);
        }

        public static GenericMeasure GetReadableTimeOfArrival(int timeToArrival, bool useDays)
        {
            var timeOfArrival = new GenericMeasure();

            string value;
            string unit;

            // Only exactly -1 is treated as unknown; any other value, negative ones included, is
            // added to the current local time.
            if (timeToArrival == -1)
            {
                value = " - ";
                unit = "";
            }else
            {
                string format;
                // Calculate time of arrival.
                TimeSpan timeToDestinationTimeSpan = TimeSpan.FromSeconds(timeToArrival);
                DateTime timeOfArrivalDateTime = DateTime.Now.Add(timeToDestinationTimeSpan);

                if (useDays)
                {
                    // Days counts whole 24-hour periods, not calendar days, so an arrival past
                    // midnight but less than a day away still gets the time-only format.
                    int arrivalDays = TimeSpan.FromSeconds(timeToArrival).Days;
                    if (arrivalDays > 0)
                    {
                        format = TimeOfArrivalPlus1DayContentSelectorFormat();
                        unit = "";
                    }
                    else
                    {
                        format = TimeFormatter.ShortestTimeFormat;
                        // On a 12-hour clock the unit is the lowercased AM/PM designator, or just
                        // "a" or "p" by hour under the zh-CN UI culture.
                        unit = Is24hTimeFormat() ? "" : (!IsChina() ? timeOfArrivalDateTime.ToString("tt").ToLower() : (timeOfArrivalDateTime.Hour < 12 ? "a" : "p"));
                    }
                }
                else
                {
                    format = TimeFormatter.ShortestTimeFormat;
                    unit = Is24hTimeFormat() ? "" : (!IsChina() ? timeOfArrivalDateTime.ToString("tt").ToLower() : (timeOfArrivalDateTime.Hour < 12 ? "a" : "p"));
                }

                // In the day-crossing case the format itself carries the AM/PM marker and the
                // date, which is why its unit is left empty.
                value = timeOfArrivalDateTime.ToString(format);
            }

            timeOfArrival.Unit = unit;
            timeOfArrival.Value = value;

            return timeOfArrival;
        }

        public static GenericMeasure GetReadableTimeToDestination(int timeToArrival)
        {
            return TimeHelper.GetReadableMeasure(timeToArrival, false);
        }

        private static string TimeOfArrivalPlus1DayContentSelectorFormat()
        {
            //  Example: 08:30 31.05.2015
            if (string.IsNullOrEmpty(timeOfArrivalPlus1DayContentSelectorFormat))
            {
                // Built once from the current culture's short date pattern; a 12-hour culture gets
                // the designator appended directly after the minutes.
                string dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                string format = Is24hTimeFormat()
                    ? "H:mm"
                    : "h:mmtt";

                timeOfArrivalPlus1DayContentSelectorFormat = format + " " + dateFormat;
            }
            return timeOfArrivalPlus1DayContentSelectorFormat;
        }

        private static bool Is24hTimeFormat()
        {
            if (!is24hTimeFormat.HasValue)
            {
                // A 't' in the long time pattern means an AM/PM designator is shown, so its
                // absence is taken as a 24-hour clock.
                is24hTimeFormat = !CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Contains("t");
            }
            return is24hTimeFormat.Value;
        }

        private static bool IsChina()
        {
            if (!isChina.HasValue)
            {
                // This checks the UI culture rather than the formatting culture used elsewhere
                // here, and matches only the exact name zh-CN.
                isChina = CultureInfo.CurrentUICulture.Name == "zh-CN";
            }
            return isChina.Value;
        }

        #endregion
    }
}
