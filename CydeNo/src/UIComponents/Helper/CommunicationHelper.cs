using CydeNo.OneWorld;
using CydeNo.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.UIComponents.Helper
{
    /// <summary>
    /// Communication helper class providing some static methods
    /// </summary>
    public class CommunicationHelper
    {
        /// <summary>
        /// Checks system settings and controls if online or not, or if roaming is enabled and data is blocked
        /// </summary>
        /// <param name="checkRoaming">Should we check for roaming or not</param>
        /// <returns>The communication failure reason if there is no online connection, CommunicationFailReason.None if there is online connection</returns>
        public static CommunicationFailReason CheckNetworkAvailability(Boolean checkRoaming = true)
        {
            // Only OFFLINE mode yields a failure; every other mode returns None.
            CommunicationFailReason failReason = CommunicationFailReason.None;
            // Check system settings
            if (NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.OFFLINE)
            {
                // Roaming is reported only when checkRoaming is set. With it off, an offline
                // device that is roaming reports CommunicationNoNetwork.
                if (checkRoaming && NetworkConnectivityService.Current.IsInRoaming)
                {
                    failReason = CommunicationFailReason.CommunicationNoRoaming;
                }
                else
                {
                    failReason = CommunicationFailReason.CommunicationNoNetwork;
                }

            }
            
            return failReason;
        }

        /// <summary>
        /// Checks if network access is enabled, but roaming onitions prevent connecting
        /// </summary>
        /// <returns>True if network acces is allowed, but roaming blocks it; false otherwise (no network access, or roaming enabled)</returns>
        public static Boolean CheckIsOnlineInRoaming()
        {
            // True only when the mode is ONLINE and the device is roaming; every other combination
            // returns false.
            var roamingBlocked = false;
            // Check system settings
            if (NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.ONLINE &&
                NetworkConnectivityService.Current.IsInRoaming)
            {
                roamingBlocked = true;
            }

            return roamingBlocked;
        }
    }
}
