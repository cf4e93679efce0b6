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
            get { return Sim == null ? 0 : Sim.ImsiMcc; }
        }

        /// <summary>
        /// Mobile network code of the SIM's network; 0 when none was read.
        /// </summary>
        public static int Mnc
        {
            get { return Sim == null ? 0 : Sim.ImsiMnc; }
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

        /// <summary>
        /// The engine runtime's device configuration, which reads the SIM; null before the runtime is made.
        /// </summary>
        private static Nokia.CALTATO.IConfiguration Sim
        {
            get { return Drive.Services.ApplicationService.NmaaRuntime == null ? null : Drive.Services.ApplicationService.NmaaRuntime.Configuration; }
        }
    }
}
