using System.Device.Location;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// What the China variant of the map engine allows: its coordinates are shifted, so raw
    /// locations and routes are not shared; places are shared by their id.
    /// </summary>
    public static class ChinaConfiguration
    {
        /// <summary>
        /// True when the engine's configuration is the China variant.
        /// </summary>
        public static bool IsChinaVariant
        {
            get
            {
                var runtime = NmaaRuntime.Current.Runtime;
                return runtime != null && runtime.Configuration != null && runtime.Configuration.IsChinaVariant;
            }
        }

        public static bool IsSharePlaceAllowed
        {
            get { return true; }
        }

        public static bool IsShareLocationAllowed
        {
            get { return !IsChinaVariant; }
        }

        public static bool IsShareRouteAllowed
        {
            get { return !IsChinaVariant; }
        }

        /// <summary>
        /// True when the coordinate lies in the engine's shifted coordinate system (China variant only).
        /// </summary>
        public static bool IsShiftedCoordinate(GeoCoordinate coordinate)
        {
            if (coordinate == null || coordinate.IsUnknown || !IsChinaVariant)
            {
                return false;
            }

            double latitude, longitude;
            return NmaaRuntime.Current.Runtime.Sensors.ChinaShift(coordinate.Latitude, coordinate.Longitude, out latitude, out longitude);
        }
    }
}
