using System;
using System.Collections.Generic;
using System.Linq;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This static class validates manually the ScaleFactor for specified devices and screen resolution.
    /// </summary>
    public static class ScaleFactorValidator
    {
        /// <summary>
        /// Returns the device name by calling Microsoft.Phone.Info.DeviceStatus.DeviceName.
        /// </summary>
        private static readonly string DeviceName = Microsoft.Phone.Info.DeviceStatus.DeviceName;

        /// <summary>
        /// Custom scale factors for the devices whose name contains the key.
        /// </summary>
        private static readonly Dictionary<string, double> CustomScaleFactors = new Dictionary<string, double>
        {
            {"RM-1085", 300d},
            {"RM-1116", 300d},
            {"RM-1104", 300d},
            {"RM-1105", 300d},
            {"RM-1118", 300d},

            {"RM-1089", 112.5},
            {"RM-1090", 112.5},
            {"RM-1091", 112.5},
            {"RM-1092", 112.5},

            {"RM-1062", 150},
            {"RM-1063", 150},
            {"RM-1064", 150},
            {"RM-1065", 150},
            {"RM-1066", 150},
            {"RM-1067", 150},
            {"RM-1096", 150},

            {"RM-1072", 150},
            {"RM-1073", 150},
            {"RM-1074", 150},
            {"RM-1075", 150},
            {"RM-1077", 150},
            {"RM-1009", 150},
            {"RM-1113", 150},
            {"RM-1127", 150},
            {"RM-1140", 150},
            {"RM-1141", 150},
  
            {"RM-1099", 100},
        };

        /// <summary>
        /// One method for validation of the ScaleFactor, it validates the current screen resolution and current device name with the CustomScaleFactors dictionary, if the device name exist in the dictionary return the ScaleFactor value for that specific device, otherwise return the standard system scale factor
        /// </summary>
        /// <param name="scaleFactor">ScaleFactor value standard one.</param>
        /// <param name="screenWidth">The value of the screen width.</param>
        /// <returns>Return the specified scale factor in the dictionary for that devices or the standard one.</returns>
        public static double Validate(double scaleFactor, int screenWidth = 0)
        {
            // A 1080-pixel width always returns 225 and is checked before the device table, so a
            // listed model with that width never gets its table value.
            if (screenWidth == 1080)
                return 225d;
            // Matching uses Contains on the device name, so a key only needs to appear somewhere
            // in the name. Dictionary enumeration order is not guaranteed, so if two keys both
            // occur in one name, either value may be returned.
            var customScaleFactor = CustomScaleFactors.FirstOrDefault(p => DeviceName.Contains(p.Key));
            // A KeyValuePair with a null key and 0 value means no key matched, because
            // FirstOrDefault returns the default pair when nothing is found.
            if (!customScaleFactor.Equals( default(KeyValuePair<string, double>)))
            {
                // For example, a device name containing "RM-1099" yields 100 whatever scale factor
                // was passed.
                return customScaleFactor.Value;
            }
            // Unlisted devices keep the scale factor the caller passed in, unchanged.
            return scaleFactor;
        }
    }

    /// <summary>
    /// Offers functionalities involving the map.
    /// </summary>
    public static class MapsHelper
    {
        /// <summary>
        /// Version of the currently used map resource.
        /// </summary>
        public static string MapVersion = NmaaRuntime.Current.Runtime.MapVersion;
    }
}
