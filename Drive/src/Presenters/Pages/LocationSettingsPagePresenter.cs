/*
 * Binds a location toggle to AppSettings.LocationEnabled. The page value is re-read from settings
 * every time the page is navigated to. A toggle click writes the setting and re-syncs the toggle
 * if the setting reads back differently. The privacy link opens directly when the app is online,
 * otherwise through a go-online dialog.
 */
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using System;
using System.Windows;
using System.Windows.Input;
using Drive.Controls.Toolkit;
using Drive.FrameworkExtensions;

namespace Drive.Presenters.Pages
{
    public class LocationSettingsPagePresenter : ApplicationPagePresenter
    {
        private ILocationSettingsPage locationSettingsPage;
        private IAppSettingsService appSettings;

        #region IScbePagePresenter implementation

        public override void Setup(IPage page)
        {
            appSettings = ApplicationContext.Services.AppSettings;
            locationSettingsPage = (ILocationSettingsPage)page;
            locationSettingsPage.NavigatedTo += OnNavigatedTo;          
            locationSettingsPage.LocationItemClick += OnLocationItemClicked;
            locationSettingsPage.PrivacyPolicyTap += OnPrivacyPolicyTapped;
        }

        private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            SetupPageValues();
        }

        #endregion

        private void OnLocationItemClicked(object sender, RoutedEventArgs e)
        {
            // The sender must be a ToggleSwitch with a non-null IsChecked, or this throws.
            var toggle = sender as ToggleSwitch;
            var toggleSelection = toggle.IsChecked.Value;

            appSettings.LocationEnabled = toggleSelection;

            // The value is read back: if setting true still reads false, for example, the toggle
            // is reset to the stored value.
            bool chosen = (appSettings.LocationEnabled == toggleSelection);
            if (!chosen)
            {
                SetupPageValues();
            }
        }

        private void OnPrivacyPolicyTapped(object sender, GestureEventArgs e)
        {
            Uri uriPrivacyPage = new Uri("http://privacy.example/app/", UriKind.Absolute);
            GoToSite(uriPrivacyPage);
        }

        ///<Summary>
        ///UI UPDATE
        ///</Summary>

        #region UI UPDATE
        private void SetupPageValues()
        {
            bool locationUseEnabled = appSettings.LocationEnabled;
            locationSettingsPage.IsLocationOn = locationUseEnabled;
        }
        #endregion


        ///<Summary>
        ///HELPERS
        ///</Summary>

        #region HELPERS
        private void GoToSite(Uri uri)
        {
            bool app_online = appSettings.Online;
            // The same action is run directly when online or handed to the dialog otherwise, so
            // both paths open the same link.
            Action onGoOnlineCallback = () => { FwUtils.OpenExternalLink(uri); };
            if (app_online)
            {
                onGoOnlineCallback();
            }
            else
            {
                locationSettingsPage.ShowGoOnlineDialog(onGoOnlineCallback);
            }            
        }
        #endregion
    }
}
