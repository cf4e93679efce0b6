/*
 * Shows why the commute feature cannot run yet, or moves on to the commute list once every
 * prerequisite is met. SetupPageOrNavigateForward checks the conditions in a fixed order and shows
 * the state for the first one that fails. It runs on arrival and after each enable button, so
 * enabling one setting either reveals the next blocker or proceeds. The link handlers only open
 * system settings pages and do not run the check again.
 */
using Drive.FrameworkExtensions;
using Drive.Model.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Presenters.CommonActions;
using Drive.Services.Interfaces;
using Drive.Utils;
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages
{
    public class CommuteErrorPagePresenter : ApplicationPagePresenter
    {
        private const int GPS_TIMEOUT_SEC = 10;
        private ICommuteErrorPage commuteErrorPage;
        private IMyRouteAvailabilityService myRouteAvailability;
        private INetworkInfoService networkService;
        private IAppSettingsService appSettings;
        private IPositioningService positioning;

        public override void Setup(FrameworkExtensions.IPage page)
        {
            this.commuteErrorPage = (ICommuteErrorPage)page;
            this.myRouteAvailability = ApplicationContext.Services.MyRouteAvailability;
            this.networkService = ApplicationContext.Services.NetworkInfo;
            this.appSettings = ApplicationContext.Services.AppSettings;
            this.positioning = ApplicationContext.Services.Positioning;

            this.commuteErrorPage.NavigatedTo += OnNavigatedTo;
            this.commuteErrorPage.DeviceOfflineLinkClick += OnDeviceOfflineLinkClicked;
            this.commuteErrorPage.GoOnlineButtonClick += OnGoOnlineButtonClicked;
            this.commuteErrorPage.LocationSettingsLinkClick += OnLocationSettingsLinkClicked;
            this.commuteErrorPage.EnableGPSButtonClick += OnEnableGPSButtonClicked;
            this.commuteErrorPage.EnableMyRouteButtonClick += OnEnableMyRouteButtonClicked;
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // The arrival URI is passed to the helper before the state check, so the back stack is
            // adjusted before any forward navigation.
            MyRoutePageNavigationAction.RemoveBackEntriesIfFromLiveTile(e.Uri);
            SetupPageOrNavigateForward();
        }

        private async void OnDeviceOfflineLinkClicked(object sender, EventArgs e)
        {
            // In airplane mode the airplane settings page opens; otherwise the cellular settings
            // page opens.
            string wirelessUri = this.networkService.IsAirplaneMode() ? "ms-settings-airplanemode:" : "ms-settings-cellular:";
            await Windows.System.Launcher.LaunchUriAsync(new Uri(wirelessUri));
        }

        private void OnEnableMyRouteButtonClicked(object sender, RoutedEventArgs e)
        {
            this.appSettings.MyRouteUserEnabled = true;
            SetupPageOrNavigateForward();
        }

        private void OnGoOnlineButtonClicked(object sender, RoutedEventArgs e)
        {
            this.appSettings.Online = true;
            SetupPageOrNavigateForward();
        }

        private void OnEnableGPSButtonClicked(object sender, RoutedEventArgs e)
        {
            this.appSettings.LocationEnabled = true;
            SetupPageOrNavigateForward();
        }

        private async void OnLocationSettingsLinkClicked(object sender, EventArgs e)
        {
            Uri uri = new Uri("ms-settings-location:");
            await Windows.System.Launcher.LaunchUriAsync(uri);
        }

        private void SetupPageOrNavigateForward()
        {
            // Checks run in this order: support, user enable, device connection, app online,
            // device location, app location. For example, a device that is offline with location
            // off shows the offline state first, and the location state appears on a later run
            // once the connection is back.
            if (!this.myRouteAvailability.IsSupported)
            {
                this.commuteErrorPage.SetupNotSupportedState();
                return;
            }
            if (!this.appSettings.MyRouteUserEnabled)
            {
                this.commuteErrorPage.SetupMyRouteDisabledState();
                return;
            }
            if (!this.networkService.IsConnectionEnabled())
            {
                this.commuteErrorPage.SetupDeviceOfflineState();
                return;
            }
            if (!this.appSettings.Online)
            {
                this.commuteErrorPage.SetupApplicationOfflineState();
                return;
            }
            if (!this.positioning.DeviceLocationSettingEnabled)
            {
                this.commuteErrorPage.SetupGPSDeviceDisabledState();
                return;
            }
            if (!this.appSettings.LocationEnabled)
            {
                this.commuteErrorPage.SetupGPSApplicationDisabledState();
                return;
            }

            // When every prerequisite is met but first-time setup is not done, the page pops back
            // instead of opening the list.
            if (!this.appSettings.MyRouteFTUSetupDone)
            {
                NavigationHelper.PopBack();
                return;
            }

            // The current page's query parameters are forwarded to the commute list. This page is
            // then removed from the back stack, so Back from the list skips it.
            IDictionary<string, string> currentPageParams = UriParamHelper.ParseURIParameters(NavigationHelper.CurrentUri.OriginalString);
            NavigationHelper.Navigate("/Pages/CommuteListPage.xaml" + UriParamHelper.ToQueryString(currentPageParams));
            NavigationHelper.RemoveBackEntryWhenNavigated();
        }
    }
}
