namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using Drive.Entities;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for Commute Error page.
    /// </summary>
    public interface ICommuteErrorPage : IPage
    {
        /// <summary>
        /// Occurs when the device offline hypertext is clicked.
        /// </summary>
        event EventHandler DeviceOfflineLinkClick;

        /// <summary>
        /// Occurs when the location settings hypertext is clicked.
        /// </summary>
        event EventHandler LocationSettingsLinkClick;

        /// <summary>
        /// Occurs when the go online button is pressed.
        /// </summary>
        event RoutedEventHandler GoOnlineButtonClick;

        /// <summary>
        /// Occurs when the enable My Route button is pressed.
        /// </summary>
        event RoutedEventHandler EnableMyRouteButtonClick;

        /// <summary>
        /// Occurs when the enable GPS button is pressed.
        /// </summary>
        event RoutedEventHandler EnableGPSButtonClick;

        /// <summary>
        /// Setups the page for "not supported" error type.
        /// </summary>
        void SetupNotSupportedState();

        /// <summary>
        /// Setups the page for GPS is turned off on the device.
        /// </summary>
        void SetupGPSDeviceDisabledState();

        /// <summary>
        /// Setups the page for application has no GPS permission.
        /// </summary>
        void SetupGPSApplicationDisabledState();

        /// <summary>
        /// Setups the page for the device is offline.
        /// </summary>
        void SetupDeviceOfflineState();

        /// <summary>
        /// Setups the page for application has no online permission.
        /// </summary>
        void SetupApplicationOfflineState();

        /// <summary>
        /// Setups the page for My Route is disabled by the user.
        /// </summary>
        void SetupMyRouteDisabledState();
    }
}
