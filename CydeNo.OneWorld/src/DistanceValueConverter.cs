/*
 * Formats meters or seconds as localized ValueUnit objects for map labels.
 * DistanceValueUnitObjectConverter does the work: the ConvertType passed as parameter picks
 * distance, walking minutes for short distances, or a duration, and the region unit setting picks
 * kilometers or a mile, yard or feet display. DistanceValueConverter wraps it for bindings, always
 * asking for Distance and returning the ValueUnit's Translation string.
 */
using CydeNo.OneWorld.I18n;
using System;
using System.Globalization;
using System.Windows.Data;


namespace CydeNo.OneWorld
{
    /// <summary>
    /// This converter can be used in converting a value from meter to proper distance string with correct unit.
    /// It looks like: 999m for less than 1km, [0.1-10)km for 1km to 10km, and 10km+ for more than 10km
    /// </summary>
    internal class DistanceValueConverter : IValueConverter
    {
        readonly IMapSettings settings;
        readonly DistanceValueUnitObjectConverter distanceValueUnitObjectConverter;

        public DistanceValueConverter(IMapSettings settings)
        {
            this.settings = settings;
            // RegionUnits is read again on every conversion, so later changes to the settings
            // apply to later conversions.
            this.distanceValueUnitObjectConverter = new DistanceValueUnitObjectConverter(this.settings);
        }

        /// <summary>
        /// The binding's own parameter is ignored; Distance is always requested.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var result = (ValueUnit)this.distanceValueUnitObjectConverter.Convert(value, targetType, DistanceValueUnitObjectConverter.ConvertType.Distance, culture);

            if (result == null)
            {
                return string.Empty;
            }

            return result.Translation;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // not implemented
            return null;
        }
    }

    /// <summary>
    /// This converter can be converted to a value unit
    /// </summary>
    internal class DistanceValueUnitObjectConverter
    {
        /// <summary>
        /// Default and TranslationShortInfoBubble equal Distance and TimeToArrival equals Time, so
        /// Convert treats each alias exactly like its target.
        /// </summary>
        public enum ConvertType
        {
            Distance,
            DistanceTime,
            Time,
            Default = Distance,
            TranslationShortInfoBubble = Distance,
            TimeToArrival = Time
        }
        /// <summary>
        /// Below this, Distance may fall back to yards or feet, and DistanceTime switches to
        /// walking minutes.
        /// </summary>
        const int DistThresholdMeters = 1000;
        readonly IMapSettings settings;

        public DistanceValueUnitObjectConverter(IMapSettings settings)
        {
            this.settings = settings;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns an empty string, not a ValueUnit, when value or settings is null.
            if (value == null || settings == null)
            {
                return string.Empty;
            }

            int distance;

            // uint goes through Convert.ToInt32, which throws OverflowException above
            // int.MaxValue; double is rounded to whole meters; any other type is unboxed as int
            // and throws InvalidCastException if it is not one.
            if (value is uint)
            {
                distance = System.Convert.ToInt32((uint)value);
            }
            else if (value is double)
            {
                distance = (int)Math.Round((double)value);
            }
            else
            {
                distance = (int)value;
            }

            // parameter must be a boxed ConvertType; a null parameter fails this unboxing.
            ConvertType type = (ConvertType)parameter;

            if (type == ConvertType.Distance || type == ConvertType.DistanceTime)
            {
                bool dist2Time = false;
                // Example: 420 m with DistanceTime returns 8 minutes; with Distance it only sets
                // dist2Time, which later allows a yard or feet result.
                if (distance < DistThresholdMeters)
                {
                    if (type == ConvertType.DistanceTime)
                    {
                        return this.ConvertMeter2Time(distance);
                    }
                    else
                    {
                        dist2Time = true;
                    }
                }
                NokiaRegistryUtils.UnitSystem regionUnit = this.settings.RegionUnits;

                // Examples: 12,400 m gives 12.4, shown as 12 km; 2,460 m gives 2.46, rounded to
                // 2.5 km; 850 m stays 850 m.
                if (regionUnit == NokiaRegistryUtils.UnitSystem.Kilometers)
                {
                    double dValue = distance / 1000d;
                    if (dValue >= 10)
                    {
                        double dValueRounded = Math.Round(dValue, 0);
                        return new ValueUnit(
                            dValueRounded.ToString(CultureInfo.InvariantCulture),
                            SdkResources.MAPSSDK_DISTANCE_KILOMETER_TEMPLATE,
                            SdkResources.MAPSSDK_DISTANCE_UNIT_KM);
                    }
                    else if (dValue >= 1)
                    {
                        double dValueRounded = Math.Round(dValue, 1);
                        return new ValueUnit(
                            dValueRounded.ToString(CultureInfo.InvariantCulture),
                            SdkResources.MAPSSDK_DISTANCE_KILOMETER_TEMPLATE,
                            SdkResources.MAPSSDK_DISTANCE_UNIT_KM);
                    }
                    else
                    {
                        return new ValueUnit(
                            distance.ToString(CultureInfo.InvariantCulture),
                            SdkResources.MAPSSDK_DISTANCE_METER_TEMPLATE,
                            SdkResources.MAPSSDK_DISTANCE_UNIT_M);
                    }
                }
                else
                {
                    const double mUnitFactor = 1.0936133;

                    // Yards are truncated to an int before miles and feet are derived from them,
                    // so feet is always a multiple of 3. Example: 1,000 m gives 1,093 yd, about
                    // 0.62 mi and 3,279 ft.
                    int yard = (int)(distance * mUnitFactor);

                    double dMile = yard * 0.000568181818;  // Cast to Double will yield correct accuracy

                    int feet = yard * 3;

                    if (dMile >= 10)
                    {
                        double dMileRounded = Math.Round(dMile, 0);
                        return new ValueUnit(
                            dMileRounded.ToString(CultureInfo.InvariantCulture),
                            SdkResources.MAPSSDK_DISTANCE_MILE_TEMPLATE,
                            SdkResources.MAPSSDK_DISTANCE_UNIT_MI);
                    }

                    // Display 1.x mile if the distance exceed by 10% else display same distance into yards, feet
                    if (dMile >= 1.1 || !dist2Time || (regionUnit == NokiaRegistryUtils.UnitSystem.Feet && feet > 500) || (regionUnit == NokiaRegistryUtils.UnitSystem.Yards && yard > 200))
                    {
                        // Every distance of 1,000 m or more lands here because dist2Time is false.
                        // Example: 500 m in Feet mode gives 546 yd and 1,638 ft, which is over
                        // 500, so it shows 0.3 mi.
                        return new ValueUnit(
                           Math.Round(dMile, 1).ToString(CultureInfo.InvariantCulture),
                           SdkResources.MAPSSDK_DISTANCE_MILE_TEMPLATE,
                           SdkResources.MAPSSDK_DISTANCE_UNIT_MI);

                    }
                    else
                    {
                        // Reached only below 1,000 m with a small count. Example: 100 m in Feet
                        // mode gives 327 ft; 150 m in Yards mode gives 164 yd. Any region unit
                        // other than Feet also ends here in yards.
                        if (regionUnit == NokiaRegistryUtils.UnitSystem.Feet)
                        {
                            return new ValueUnit(
                                       feet.ToString(CultureInfo.InvariantCulture),
                                       SdkResources.MAPSSDK_DISTANCE_FEET_TEMPLATE,
                                       SdkResources.MAPSSDK_DISTANCE_UNIT_FT);
                        }

                        return new ValueUnit(
                                    yard.ToString(CultureInfo.InvariantCulture),
                                    SdkResources.MAPSSDK_DISTANCE_YARD_TEMPLATE,
                                    SdkResources.MAPSSDK_DISTANCE_UNIT_YD);
                    }
                }
            }
            else if (type == ConvertType.Time)
            {
                // Time reads the original value as int seconds, not the rounded distance, so it
                // needs a boxed int. Example: 600 s gives 10 min; 59 s gives 0 min.
                TimeSpan timeSpan = new TimeSpan(0, 0, (int)value);
                if (timeSpan.TotalHours < 1)
                {
                    int min = timeSpan.Minutes;
                    return new ValueUnit(
                            min.ToString(CultureInfo.InvariantCulture),
                            SdkResources.MAPSSDK_DISTANCE_MINUTE_TEMPLATE,
                            SdkResources.MAPSSDK_TIME_UNIT_MIN);
                }
                else if (timeSpan.TotalHours < 12)
                {
                    // Example: 3,900 s gives 1 hour and 5 minutes, passed as two values with their
                    // two units.
                    return new ValueUnit(
                        new string[] { timeSpan.Hours.ToString(CultureInfo.InvariantCulture), timeSpan.Minutes.ToString(CultureInfo.InvariantCulture) },
                        SdkResources.MAPSSDK_COMMA_SEPARATED_VARIABLES,
                        SdkResources.MAPSSDK_TIME_COLON_FORMAT,
                        new string[]
                        {
                            SdkResources.MAPSSDK_TIME_UNIT_H,
                            SdkResources.MAPSSDK_TIME_UNIT_MIN
                        });
                }
                else
                {
                    // A Days value of 1 uses the singular unit and any other count the plural.
                    // Example: 90,000 s gives 1 day and 1 h; 50,000 s gives 0 days and 13 h with
                    // the plural unit.
                    string day = timeSpan.Days == 1 ? SdkResources.MAPSSDK_TIME_UNIT_DAY : SdkResources.MAPSSDK_TIME_UNIT_DAYS;
                    return new ValueUnit(
                        new string[] { timeSpan.Days.ToString(CultureInfo.InvariantCulture), timeSpan.Hours.ToString(CultureInfo.InvariantCulture) },
                        SdkResources.MAPSSDK_COMMA_SEPARATED_VARIABLES,
                        SdkResources.MAPSSDK_TIME_COLON_FORMAT,
                        new string[]
                        {
                            day, 
                            SdkResources.MAPSSDK_TIME_UNIT_H 
                        });
                }
            }

            // Any parameter outside the three distinct ConvertType values falls through to an
            // empty ValueUnit.
            return new ValueUnit(string.Empty, string.Empty, string.Empty);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // not implemented
            return null;
        }

        private object ConvertMeter2Time(int meters)
        {
            // 3000 / 60 is evaluated in integers as exactly 50 meters per minute.
            const double metersPerMinute = 3000 / 60;  // meter per minute
            // Example: 420 m gives 8.4, rounded to 8 minutes; 20 m gives 0.4, rounded to 0 and
            // raised to the one-minute minimum.
            double hour = Math.Round(meters * 1.0 / metersPerMinute, 0);
            if (hour < 1)
            {
                hour = 1;
            }
            return new ValueUnit(
                hour.ToString(CultureInfo.InvariantCulture),
                SdkResources.MAPSSDK_DISTANCE_MINUTE_TEMPLATE,
                SdkResources.MAPSSDK_TIME_UNIT_MIN);
        }
    }

}
