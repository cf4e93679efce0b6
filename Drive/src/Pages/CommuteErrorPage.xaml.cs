using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Drive.Pages
{
    /// <summary>
    /// Why the commute cannot start, with the one action that fixes it.
    /// </summary>
    public partial class CommuteErrorPage : ApplicationPage, Interfaces.ICommuteErrorPage
    {
        public event EventHandler DeviceOfflineLinkClick;
        public event EventHandler LocationSettingsLinkClick;

        public event RoutedEventHandler GoOnlineButtonClick
        {
            add { GoOnlineButton.Click += value; }
            remove { GoOnlineButton.Click -= value; }
        }

        public event RoutedEventHandler EnableMyRouteButtonClick
        {
            add { EnableMyRouteButton.Click += value; }
            remove { EnableMyRouteButton.Click -= value; }
        }

        public event RoutedEventHandler EnableGPSButtonClick
        {
            add { EnableGPSButton.Click += value; }
            remove { EnableGPSButton.Click -= value; }
        }

        public CommuteErrorPage()
        {
            InitializeComponent();
        }

        public void SetupNotSupportedState()
        {
            ShowState(StringResources.WP_Drive_MyCommute_Error_disabled, null, null);
        }

        public void SetupGPSDeviceDisabledState()
        {
            ShowState(StringResources.wp7_drive_gps_disabled_not, LocationSettingsLink, StringResources.wp7_drive_location_setting_item);
        }

        public void SetupGPSApplicationDisabledState()
        {
            ShowState(StringResources.wp7_drive_location_setting_off_err, EnableGPSButton, StringResources.wp7_drive_location_setting_item);
        }

        public void SetupDeviceOfflineState()
        {
            ShowState(StringResources.WP_Drive_MyCommute_Error_offline, DeviceOfflineLink, StringResources.WP_Drive_MyCommute_Error_offline_1);
        }

        public void SetupApplicationOfflineState()
        {
            ShowState(StringResources.WP_Drive_MyCommute_Error_offline, GoOnlineButton, StringResources.wp7_drive_dgl_GoOnline_1);
        }

        public void SetupMyRouteDisabledState()
        {
            ShowState(StringResources.WP_Drive_MyCommute_Error_deactivated, EnableMyRouteButton, StringResources.WP_Drive_MyCommute_Error_deactivated_activate);
        }

        /// <summary>
        /// Shows the message and the one action of the state (none when null).
        /// </summary>
        private void ShowState(string message, ContentControl action, string actionText)
        {
            ErrorText.Text = message;
            foreach (var control in new ContentControl[] { DeviceOfflineLink, LocationSettingsLink, GoOnlineButton, EnableMyRouteButton, EnableGPSButton })
            {
                control.Visibility = control == action ? Visibility.Visible : Visibility.Collapsed;
            }
            if (action != null)
            {
                action.Content = actionText;
            }
        }

        private void OnDeviceOfflineLinkClick(object sender, RoutedEventArgs e)
        {
            if (DeviceOfflineLinkClick != null)
                DeviceOfflineLinkClick(this, EventArgs.Empty);
        }

        private void OnLocationSettingsLinkClick(object sender, RoutedEventArgs e)
        {
            if (LocationSettingsLinkClick != null)
                LocationSettingsLinkClick(this, EventArgs.Empty);
        }
    }
}
