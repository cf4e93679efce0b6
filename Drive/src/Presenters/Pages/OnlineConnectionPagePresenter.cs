/*
 * Drives the online-connection page: one toggle bound to the app's Online setting, a status
 * subtitle, and a scroll container whose state is kept in PageState. Setup subscribes to the page
 * events. NavigatedTo fills in the toggle and subtitle, then restores the scroll state;
 * NavigatedFrom saves it back; orientation changes are passed to the container.
 */
using Drive.Framework;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Navigation;
using Drive.Controls.Toolkit;
using Drive.Common.Assets.i18n;

namespace Drive.Presenters.Pages
{
    public class OnlineConnectionPagePresenter : ApplicationPagePresenter
    {
        private IOnlineConnectionPage onlineConnectionPage;
        private IAppSettingsService appSettings;

        public override void Setup(IPage page)
        {
            appSettings = ApplicationContext.Services.AppSettings;
            onlineConnectionPage = (IOnlineConnectionPage)page;
            onlineConnectionPage.NavigatedTo += OnNavigatedTo;
            onlineConnectionPage.NavigatedFrom += OnNavigatedFrom;
            onlineConnectionPage.OrientationChanged += OnOrientationChanged;
            onlineConnectionPage.OnlineConnectionItemClick += OnOnlineConnectionItemClick;
        }

        private void OnOnlineConnectionItemClick(object sender, RoutedEventArgs e)
        {
            // The new value is read from the toggle that raised the event. The setting is written
            // only when it differs, and the roaming check runs only on a change from off to on.
            // The subtitle is updated in every case.
            var newValue = (sender as Drive.Controls.Toolkit.ToggleSwitch).IsChecked.Value;
            if (appSettings.Online != newValue)
            {
                appSettings.Online = newValue;
                if (appSettings.Online)
                {
                    var roamingCheck = new RoamingCheckPresenter();
                    roamingCheck.CheckRoaming();
                }
            }
            UpdateSubtitle(newValue);
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Runs on every arrival, so the toggle and subtitle are set from the current setting
            // before the saved scroll state is applied.
            SetupInitialPageValues();
            onlineConnectionPage.PageScrollableContainer.LoadStateFrom(onlineConnectionPage.PageState);
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            onlineConnectionPage.PageScrollableContainer.SaveStateTo(onlineConnectionPage.PageState);
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            onlineConnectionPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        private void SetupInitialPageValues()
        {
            var online = appSettings.Online;
            onlineConnectionPage.OnlineConnectionItemValue = online;
            UpdateSubtitle(online);
        }

        /// <summary>
        /// True selects the On status text and false the Off text.
        /// </summary>
        private void UpdateSubtitle(bool locationOn)
        {
            onlineConnectionPage.OnlineConnectionSwitchSubtitle = locationOn ? StringResources.WP_Drive_online_connection_Status_On : StringResources.WP_Drive_online_connection_Status_Off;
        }
    }
}
