using System;
using System.Linq;
using Drive.Services.Interfaces;
using Microsoft.Phone.Net.NetworkInformation;

namespace Drive.Services
{
    /// <summary>
    /// Reads the connection state from the phone's network information.
    /// </summary>
    public class NetworkInfoService : INetworkInfoService
    {
        private bool connectionAvailable;
        private bool roaming;

        public event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;
        public event EventHandler RoamingStarted;

        public NetworkInfoService()
        {
            connectionAvailable = IsConnectionAvaliable();
            roaming = IsRoaming();
            DeviceNetworkInformation.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public bool IsConnectionAvaliable()
        {
            return DeviceNetworkInformation.IsNetworkAvailable;
        }

        public bool IsConnectionAvailableCached()
        {
            return connectionAvailable;
        }

        public bool IsConnectionEnabled()
        {
            return DeviceNetworkInformation.IsWiFiEnabled || DeviceNetworkInformation.IsCellularDataEnabled;
        }

        public bool HasWifiConnection()
        {
            return CurrentConnectionType() == NetworkInterfaceType.Wireless80211;
        }

        /// <summary>
        /// No radio at all: Wi-Fi off and no mobile operator.
        /// </summary>
        public bool IsAirplaneMode()
        {
            return !DeviceNetworkInformation.IsWiFiEnabled && string.IsNullOrEmpty(DeviceNetworkInformation.CellularMobileOperator);
        }

        /// <summary>
        /// A connected mobile broadband interface reports roaming.
        /// </summary>
        public bool IsRoaming()
        {
            return new NetworkInterfaceList().Any(info => info.InterfaceState == ConnectState.Connected &&
                (info.InterfaceType == NetworkInterfaceType.MobileBroadbandGsm || info.InterfaceType == NetworkInterfaceType.MobileBroadbandCdma) &&
                info.Characteristics == NetworkCharacteristics.Roaming);
        }

        public NetworkInterfaceType CurrentConnectionType()
        {
            return NetworkInterface.NetworkInterfaceType;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            connectionAvailable = IsConnectionAvaliable();
            bool wasRoaming = roaming;
            roaming = IsRoaming();

            var handler = NetworkAvailabilityChanged;
            if (handler != null)
                handler(this, e);

            var roamingHandler = RoamingStarted;
            if (roaming && !wasRoaming && roamingHandler != null)
                roamingHandler(this, EventArgs.Empty);
        }
    }
}
