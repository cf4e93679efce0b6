using System;
using Drive.Entities;
using Drive.Services.Interfaces;
using Drive.Common.Assets.i18n;

namespace Drive.Utils
{
    /// <summary>
    /// Contains functionality to help with distance units conversion and display.
    /// </summary>
    public static class DistanceHelper
    {
        #region Constants

        /// <summary>
        /// 1 foot in meters
        /// </summary>
        public const double FOOT_IN_METERS = 0.3048;

        /// <summary>
        /// 1 meter in feet
        /// </summary>
        public const double METER_IN_FEET = 3.280839895013123;

        /// <summary>
        /// 1 mile in feet
        /// </summary>
        public const double MILE_IN_FEET = 5280;

        /// <summary>
        /// The foot in miles
        /// </summary>
        public const double FOOT_IN_MILES = 0.0001893939393939394;


        /// <summary>
        /// 1 yard in meters
        /// </summary>
        public const double YARD_IN_METERS = 0.9144;

        /// <summary>
        /// 1 meter in yards
        /// </summary>
        public const double METER_IN_YARDS = 1.0936132983377078;

        /// <summary>
        /// 1 mile in yards
        /// </summary>
        public const double MILE_IN_YARDS = 1760;
        
        /// <summary>
        /// 1 yard in miles
        /// </summary>
        public const double YARD_IN_MILES = 0.0005681818181818182;

        /// <summary>
        /// The kilometers in mile
        /// </summary>
        public const double KILOMETERS_IN_MILE = 1.6093;

        /// <summary>
        /// These are read from the string resources once, when the class is first touched, so a
        /// later change of UI language is not reflected here.
        /// </summary>
        public static string UNIT_METERS = StringResources.wp7_drive_unit_meters;
        public static string UNIT_YARDS = StringResources.wp7_drive_unit_yards;
        public static string UNIT_FEET = StringResources.wp7_drive_unit_feet;
        public static string UNIT_KILOMETERS = StringResources.wp7_drive_unit_kilometers;
        public static string UNIT_MILES = StringResources.wp7_drive_unit_miles;
        #endregion

        #region Public methods
        /// <summary>
        /// Gets Readable-distance string which corresponds to the given distance in the 
        /// given unit system.
        /// </summary>
        /// <param name="distance">Distance in meters.</param>
        /// <param name="unitSystem">The unit system.</param>
        /// <returns>String format of given distance.</returns>
        public static String GetReadableDistance(double distance, UnitSystem unitSystem)
        {
            GenericMeasure measure = GetReadableDistanceMeasure(distance, unitSystem, 0);
            // Value and unit are joined with no separator, e.g. "250" and "m" give "250m" if the
            // unit resource has no leading space.
            return measure.Value + measure.Unit;
        }

        /// <summary>
        /// Gets Readable-distance GenericMeasure for distance in meters which corresponds to the given distance in the 
        /// current unit system.
        /// </summary>
        /// <param name="distance">Distance in meters.</param>
        public static GenericMeasure GetReadableDistanceMeasure(double distance)
        {
            // Uses the unit system from the app settings at the time of the call.
            return GetReadableDistanceMeasure(distance, ApplicationContext.Services.AppSettings.Unit, 0);
        }

        /// <summary>
        /// Gets Readable-distance GenericMeasure which corresponds to the given distance in the 
        /// given unit system.
        /// </summary>
        /// <param name="distance">Distance in meters.</param>
        /// <param name="unitSystem">The unit system.</param>
        /// <param name="minimalUnitResolution">The minimal unit resolution.
        /// Readable distance is rounded to be a multiple of <paramref name="minimalUnitResolution"/></param>
        /// <returns>String format of given distance.</returns>
        public static GenericMeasure GetReadableDistanceMeasure(double distance, UnitSystem unitSystem, int minimalUnitResolution = 0)
        {
            GenericMeasure result = null;

            // Negative distances show " - " with the short unit of the system; zero is still
            // formatted as a real distance.
            if (distance >= 0)
            {
                if (unitSystem == UnitSystem.Metric)
                {
                    // Only the metric path applies minimalUnitResolution; the imperial paths
                    // ignore it.
                    result = RoundMetric(distance, unitSystem, minimalUnitResolution);
                }
                else
                {
                    // If unit UK Imperial - convert in yards otherwise in feet
                    if (unitSystem == UnitSystem.ImperialUK)
                    {
                        // The input is meters, so it is converted first; e.g. 100 m becomes about
                        // 109.4 yd.
                        distance = distance * METER_IN_YARDS;
                        result = RoundImperialUK(distance);
                    }
                    else
                    {
                        // Any system other than Metric and ImperialUK is treated as US, in feet;
                        // e.g. 100 m becomes about 328.1 ft.
                        distance = distance * METER_IN_FEET;
                        result = RoundImperialUS(distance);
                    }
                }
            }
            else
            {
                result = new GenericMeasure { Value = " - ", Unit = GetCurrentShortDistanceUnit(unitSystem) };
            }

            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the current short distance unit for current unit system.
        /// </summary>
        /// <returns>Locale representation of short distance unit</returns>
        private static string GetCurrentShortDistanceUnit(UnitSystem unit)
        {
            string unitLocale = string.Empty;

            // Any value other than the two imperial systems falls back to meters.
            switch (unit)
            {
                case UnitSystem.ImperialUK:
                    unitLocale = UNIT_YARDS;
                    break;
                case UnitSystem.ImperialUS:
                    unitLocale = UNIT_FEET;
                    break;
                default:
                    unitLocale = UNIT_METERS;
                    break;
            }

            return unitLocale;
        }

        /// <summary>
        /// Gets the current long distance unit for current unit system.
        /// </summary>
        /// <returns>Locale representation of long distance unit</returns>
        private static string GetCurrentLongDistanceUnit(UnitSystem unitSystem)
        {
            string unitLocale = string.Empty;

            // Any value other than the two imperial systems falls back to kilometers.
            switch (unitSystem)
            {
                case UnitSystem.ImperialUS:
                case UnitSystem.ImperialUK:
                    unitLocale = UNIT_MILES;
                    break;
                default:
                    unitLocale = UNIT_KILOMETERS;
                    break;
            }

            return unitLocale;
        }

        /// <summary>
        /// Rounds the metric units representation.
        /// </summary>
        /// <param name="meters">The meters.</param>
        /// <returns>Distance&amp;Unit for the distance in meters</returns>
        private static GenericMeasure RoundMetric(double meters, UnitSystem unitSystem, int minimalUnitResolution = 0)
        {
            string distValue;
            string distUnit;

            // Below 300 m, whole meters are shown. Truncating to a multiple of the resolution
            // rounds down, e.g. 287 m with resolution 25 gives 275.
            if (meters < 300.0)
            {
                // Round meters to display
                if (minimalUnitResolution != 0)
                {
                    // The cast truncates toward zero before the multiply, so this always rounds
                    // down, never to the nearest multiple.
                    meters = ((int)(meters / minimalUnitResolution)) * minimalUnitResolution;
                }
                distValue = Math.Round(meters).ToString();
                distUnit = GetCurrentShortDistanceUnit(unitSystem);
            }
            else
                if (meters < 995.0)
                {
                    // Round tens of meters to display
                    distValue = (Math.Round(meters / 10) * 10).ToString();
                    distUnit = GetCurrentShortDistanceUnit(unitSystem);
                }
                else
                    if (meters <= 100000)
                    {
                        // Round kilometers to display
                        distValue = (Math.Round(meters / 100) / 10).ToString();
                        distUnit = GetCurrentLongDistanceUnit(unitSystem);
                    }
                    else
                    {
                        // Above 100 km, whole kilometers are shown; e.g. 123456 m gives "123".
                        distValue = (Math.Round(meters / 1000)).ToString();
                        distUnit = GetCurrentLongDistanceUnit(unitSystem);
                    }

            return new GenericMeasure { Value = distValue, Unit = distUnit };
        }

        /// <summary>
        /// Rounds the imperial US units representation.
        /// </summary>
        /// <param name="feet">The feet.</param>
        /// <returns>Distance&amp;Unit for the distance in feet</returns>
        private static GenericMeasure RoundImperialUS(double feet)
        {
            string distValue;
            string distUnit;
            
            // 5280 ft make one mile, so 0.1 mi is 528 ft, the bound for showing feet.
            double miles = feet * FOOT_IN_MILES;

            // Up to 0.1 mi the value is rounded to tens of feet; e.g. 523 ft gives "520".
            if (miles <= 0.1)
            {
                // Round tens of feet to display
                distValue = (Math.Round(feet / 10) * 10).ToString();
                distUnit = GetCurrentShortDistanceUnit(UnitSystem.ImperialUS);
            }
            else
                if (miles <= 100)
                {
                    // Round tenth of miles
                    distValue = (Math.Round(miles * 10) / 10).ToString();
                    distUnit = GetCurrentLongDistanceUnit(UnitSystem.ImperialUS);
                }
                else
                {
                    distValue = (Math.Round(miles)).ToString();
                    distUnit = GetCurrentLongDistanceUnit(UnitSystem.ImperialUS);
                }

            return new GenericMeasure { Value = distValue, Unit = distUnit };
        }

        /// <summary>
        /// Rounds the imperial UK units representation.
        /// </summary>
        /// <param name="yards">The yards.</param>
        /// <returns>Distance&amp;Unit for the distance in yards</returns>
        private static GenericMeasure RoundImperialUK(double yards)
        {
            string distValue;
            string distUnit;

            // Up to 300 yd the value is rounded to fives; e.g. 287 yd gives "285".
            if (yards <= 300.0)
            {
                // Round fives to display
                distValue = (Math.Round(yards / 5) * 5).ToString();
                distUnit = GetCurrentShortDistanceUnit(UnitSystem.ImperialUK);
            }
            else
                if (yards <= 900.0)
                {
                    // Round tens to display
                    distValue = (Math.Round(yards / 10) * 10).ToString();
                    distUnit = GetCurrentShortDistanceUnit(UnitSystem.ImperialUK);
                }
                else
                {
                    // 1760 yd make one mile, so anything past 900 yd, about 0.51 mi, is shown in
                    // miles with one decimal up to 100 mi, then in whole miles.
                    double miles = yards * YARD_IN_MILES;
                    if (miles <= 100)
                    {
                        // Round tenth of miles
                        distValue = (Math.Round(miles * 10) / 10).ToString();
                        distUnit = GetCurrentLongDistanceUnit(UnitSystem.ImperialUK);
                    }
                    else
                    {
                        distValue = (Math.Round(miles)).ToString();
                        distUnit = GetCurrentLongDistanceUnit(UnitSystem.ImperialUK);
                    }
                }

            return new GenericMeasure { Value = distValue, Unit = distUnit };
        }

        #endregion
    }
}
