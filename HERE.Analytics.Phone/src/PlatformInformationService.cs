/*
 * Collects device, network, application, display, language and operating system details for
 * analytics, replacing the placeholders the constructor sets up with real values once StartService
 * runs. StartService also subscribes to network availability and orientation changes, so the Wi-Fi
 * flag and screen orientation stay current after that snapshot. StopService removes only the
 * network handler. The opt-out property reads the registry each time it is accessed instead of
 * caching a value.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Windows.Graphics.Display;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using System.Globalization;
using NokiaAnalyticsNative;

namespace HERE.Analytics.Phone
{
    internal sealed class PlatformInformationService : IPlatformInformationService, IApplicationService
    {
        /// <summary>
        /// Changed only by the orientation-changed handler; until the first change it keeps its
        /// default value, which ConvertOrientation maps to Portrait.
        /// </summary>
        private DisplayOrientations _orientation;
        private string _appVersion;

        public Model.Device DeviceInfo { get; private set; }
        public Model.Network NetworkInfo { get; private set; }
        public Model.ApplicationInfo ApplicationInfo { get; private set; }
        public Model.Display DisplayInfo { get; private set; }
        public string LanguageCode { get; private set; }
        public Model.OperatingSystem OperatingSystemInfo { get; private set; }
        public Orientation ScreenOrientation { get { return ConvertOrientation(_orientation); } }
        public Model.Wifi Wifi { get; private set; }

        public bool IsNacOptedOut
        {
            get
            {
                // A new bridge is created and the registry is read on every access, so a change in
                // consent is seen without restarting the service.
                CNARegistryBridge registry = new CNARegistryBridge();
                string telemetryRegistry = registry.GetRegistryValue("Software\\OEM\\Nokia\\Analytics", "ConsentStatus");

                if (!String.IsNullOrEmpty(telemetryRegistry))
                {
                    short analyticsValue;
                    // Only the first character is parsed: "2" or "21" gives true, while "12", "x",
                    // or an empty or missing value gives false.
                    if (short.TryParse(telemetryRegistry[0].ToString(), out analyticsValue))
                    {
                        if (analyticsValue == 2)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gives every property except Wifi an empty placeholder so it can be read before
        /// StartService; Wifi stays null until then.
        /// </summary>
        internal PlatformInformationService(string appVersion)
        {
            DeviceInfo = new Model.Device();
            NetworkInfo = new Model.Network();
            ApplicationInfo = new Model.ApplicationInfo();
            DisplayInfo = new Model.Display();
            LanguageCode = String.Empty;
            OperatingSystemInfo = new Model.OperatingSystem();

            _appVersion = appVersion;
        }

        public void StartService(ApplicationServiceContext context)
        {
            // These values are taken once here; afterwards only Wifi and the orientation are
            // updated.
            DeviceInfo = new Model.Device
            { 
                Model = GetDeviceProperty("DeviceName"),
                Manufacturer = GetDeviceProperty("DeviceManufacturer")
            };

            string carrierName = DeviceNetworkInformation.CellularMobileOperator;

            NetworkInfo = new Model.Network
            {
                Carrier = String.IsNullOrEmpty(carrierName) ? "No Network" : carrierName
            };

            ApplicationInfo = new Model.ApplicationInfo
            {
                Version = _appVersion
            };

            // Density is the logical DPI truncated to an int, so 159.9 becomes 159; without a
            // current Application the size is reported as 0 by 0.
            DisplayInfo = new Model.Display
            {
                Density = (int) DisplayProperties.LogicalDpi,
                Width =  Application.Current != null ? (int) Application.Current.Host.Content.ActualWidth  : 0,
                Height = Application.Current != null ? (int) Application.Current.Host.Content.ActualHeight : 0
            };

            LanguageCode = CultureInfo.CurrentUICulture.Name;
            
            OperatingSystemInfo = new Model.OperatingSystem
            { 
                Name = Environment.OSVersion.Platform.ToString(),
                Version = Environment.OSVersion.Version.ToString(4)
            };
            
            Wifi = new Model.Wifi
            {
                Connected = false
            };

            DeviceNetworkInformation.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;

            // Stores the raw orientation; it is converted to Landscape or Portrait only when
            // ScreenOrientation is read.
            DisplayProperties.OrientationChanged += (_) => _orientation = DisplayProperties.CurrentOrientation;

            // Runs the first Wi-Fi check off the calling thread, so Connected reads false until
            // that check finishes.
            Task.Run(() => RefreshWifiChanged());
        }

        public void StopService()
        {
            DeviceNetworkInformation.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            RefreshWifiChanged();
        }

        private void RefreshWifiChanged()
        {
            // Both 802.11 and wired Ethernet interfaces set Connected to true; every other type,
            // cellular included, sets it to false.
            switch (NetworkInterface.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.GigabitEthernet:
                    Wifi.Connected = true;
                    break;
                default:
                    Wifi.Connected = false;
                    break;
            }
        }

        /// <summary>
        /// Returns a string value unchanged, decodes a byte array as UTF-16 little-endian, and
        /// returns an empty string when the property is missing or of any other type.
        /// </summary>
        private static string GetDeviceProperty(string name)
        {
            object value = null;

            DeviceExtendedProperties.TryGetValue(name, out value);

            if (value is string)
            {
                return value as string;
            }
            else if (value is Byte[])
            {
                Byte[] rawBytes = (Byte[])value;

                return Encoding.Unicode.GetString(rawBytes, 0, rawBytes.Length);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Only Landscape and LandscapeFlipped give Landscape; Portrait, PortraitFlipped, None and
        /// any combined flag value give Portrait.
        /// </summary>
        private Orientation ConvertOrientation(DisplayOrientations orientation)
        {
            switch (orientation)
            {
                case DisplayOrientations.Landscape:
                case DisplayOrientations.LandscapeFlipped:
                    return Orientation.Landscape;

                case DisplayOrientations.Portrait:
                case DisplayOrientations.PortraitFlipped:
                default:
                    return Orientation.Portrait;
            }
        }
    }
}
