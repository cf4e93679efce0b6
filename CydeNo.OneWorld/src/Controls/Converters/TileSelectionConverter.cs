using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace CydeNo.OneWorld.Controls.Converters
{
    internal class TileSelectionConverter : IValueConverter
    {
        /// <summary>
        /// Find the desired types inside input type
        /// </summary>
        public const string ContainKey = "Contains";
        /// <summary>
        /// Check if the input type is at least one of the desired types
        /// </summary>
        public const string ExcludeKey = "Exclude";
        /// <summary>
        /// Converts the value to a bool. If parameter is ThemeType then It determines if the ThemeType flags are set. 
        /// If the get some parameters: here are the options:
        /// 1. They are a Dictionary containing at least one of TileSelectionConverter.ContainKey or TileSelectionConverter.ExcludeKey 
        /// 2. If the Dictionary contains TileSelectionConverter.ContainKey then the value has to contain at least one C TileSelectionConverter.ContainKey 
        /// 3. If the Dictionary contains TileSelectionConverter.ExcludeKey then the value is not allowed to contain or get excluded by all C TileSelectionConverter.ExcludeKey
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-ThemeType value, including null, yields false.
            if (!(value is ThemeType)) return false;

            // Without a parameter every type is accepted and none is excluded.
            ThemeType containedTypes = ThemeType.All;
            ThemeType excludedTypes = 0;
            ThemeType intValue = (ThemeType)value;

            

            var dict = parameter as Dictionary<string, ThemeType>;
            if (dict != null)
            {
                // A missing Contains key falls back to All, since TryGetValue would otherwise
                // leave zero and reject everything.
                if (!dict.TryGetValue(ContainKey, out containedTypes)) containedTypes = ThemeType.All;
                
                // A missing Exclude key leaves zero, which excludes nothing.
                dict.TryGetValue(ExcludeKey, out excludedTypes);
            }
            else if (parameter is ThemeType)
            {
                containedTypes = (ThemeType)parameter;
            }

            // True when the value shares at least one flag with the contained set and none with
            // the excluded set, e.g. flags 0b011 with Contains 0b010 and Exclude 0b100 gives true.
            return (intValue & containedTypes) != 0 && (intValue & excludedTypes) == 0;
        }

        /// <summary>
        /// Not used. Returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
