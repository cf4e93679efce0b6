using System;
using Microsoft.Phone.Net.NetworkInformation;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// The phone's data connection: whether it is on, up, over Wi-Fi or roaming.
    /// </summary>
    public interface INetworkInfoService
    {
        /// <summary>
        /// A network change reported by the phone.
        /// </summary>
        event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;

        /// <summary>
        /// Raised when a network change finds the phone roaming where it was not.
        /// </summary>
        event EventHandler RoamingStarted;

        /// <summary>
        /// A network is up now.
        /// </summary>
        bool IsConnectionAvaliable();

        /// <summary>
        /// The answer of <see cref="IsConnectionAvaliable"/> at the last network change; cheap.
        /// </summary>
        bool IsConnectionAvailableCached();

        /// <summary>
        /// Wi-Fi or cellular data is switched on.
        /// </summary>
        bool IsConnectionEnabled();

        bool HasWifiConnection();
        bool IsAirplaneMode();
        bool IsRoaming();
        NetworkInterfaceType CurrentConnectionType();
    }
}
