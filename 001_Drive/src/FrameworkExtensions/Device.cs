using System;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Info;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Facts about the phone: platform build, mobile network codes, maker and free storage.
    /// </summary>
    public static partial class Device
    {
        /// <summary>
        /// True on the platform version 8 build and later.
        /// </summary>
        public static bool HasApolloBuild
        {
            get { return Environment.OSVersion.Version.Major >= 8; }
        }

        /// <summary>
        /// Mobile country code of the SIM's network; 0 when none was read.
        /// </summary>
        public static int Mcc
        {
            get { return ReadCode("MobileCountryCode"); }
        }

        /// <summary>
        /// Mobile network code of the SIM's network; 0 when none was read.
        /// </summary>
        public static int Mnc
        {
            get { return ReadCode("MobileNetworkCode"); }
        }

        public static string Manufacturer
        {
            get { return DeviceStatus.DeviceManufacturer; }
        }

        public static string DeviceName
        {
            get { return DeviceStatus.DeviceName; }
        }

        /// <summary>
        /// Bytes left in the app's isolated storage.
        /// </summary>
        public static long GetAvailableFreeSpace()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return storage.AvailableFreeSpace;
            }
        }

        private static int ReadCode(string name)
        {
            object value;
            int code;
            return DeviceExtendedProperties.TryGetValue(name, out value) && value != null && int.TryParse(value.ToString(), out code) ? code : 0;
        }
    }
}
