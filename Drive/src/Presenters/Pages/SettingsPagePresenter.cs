/*
 * Presents the settings hub: on every arrival it reads current values from the app, guidance,
 * voice, route and license services and writes a one-line summary into each list item, with an
 * icon for units and online. It then hides items whose feature switch is off. Clicking an item
 * navigates to the matching detail page, so the summaries are rebuilt when the user comes back.
 * Setup must run first, because it casts the page, caches the services and wires every handler.
 * The voice catalog event is subscribed only while the page is shown, and the scroll position is
 * saved on leaving and restored after tombstoning.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Navigation;

using Drive.Common.Assets.i18n;
using Drive.Entities;
using Drive.Framework;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Pages.Interfaces.MapOptions;
using Drive.Presenters.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using UnitSystem = Drive.Entities.UnitSystem;

namespace Drive.Presenters.Pages
{
    public class SettingsPagePresenter : ApplicationPagePresenter, ISettingsPagePresenter
    {
        /// <summary>
        /// Folder for list icons. File names are appended by plain string concatenation, so the
        /// value must end with a slash.
        /// </summary>
        private const string IMAGE_PATH = "/Assets/Images/ListIcons/";

        private ISettingsPage settingsPage;
        private IAppSettingsService appSettings;
        private IVoiceService voice;
        private IGuidanceSettingsService guidanceSettings;
        private ILicenseService license;

        /// <summary>
        /// The page is cast to ISettingsPage before anything else, so a page of another type fails
        /// here with InvalidCastException. The services are read once and kept for the life of the
        /// presenter.
        /// </summary>
        public override void Setup(IPage page)
        {
            settingsPage = (ISettingsPage)page;

            page.OrientationChanged += OnOrientationChanged;
            page.NavigatedTo += OnNavigatedTo;
            page.NavigatedFrom += OnNavigatedFrom;

            appSettings = ApplicationContext.Services.AppSettings;
            voice = ApplicationContext.Services.Voice;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            license = ApplicationContext.Services.LicenseService;

            settingsPage.SpeedLimitItemClick += OnSpeedLimitItemClicked;
            settingsPage.VoiceItemClick += OnVoiceItemClicked;
            settingsPage.UnitsItemClick += OnUnitsItemClicked;
            settingsPage.RouteSettingsItemClick += OnRouteSettingsItemClicked;
            settingsPage.MapOptionsItemClick += OnMapOptionsItemClicked;
            settingsPage.ClearHistoryItemClick += OnClearHistoryItemClicked;
            settingsPage.GPSPowerSavingItemClick += OnGPSPowerSavingItemClicked;
            settingsPage.NavigationLicenseItemClick += OnNavigationLicenseItemClick;
            settingsPage.OnlineItemClick += OnOnlineItemClicked;
            settingsPage.LocationItemClick += OnLocationItemClicked;
            settingsPage.MyRouteItemClick += OnMyRouteItemClicked;
        }

    #region Click Handler

        private void OnVoiceItemClicked(object sender, RoutedEventArgs e)
        {
            //When Navigation Voice is empty (because user disabled all filters at once or maybe other reasons) and user
            //should be asked to allow to download new voices. And only if he agree we are going so show VoiceListPage.
            if (voice.IsEmpty && !appSettings.Online)
            {
                // The navigation is handed to the dialog as a callback instead of being run here,
                // and the return stops the direct navigation below from also firing.
                ShowGoOnlineDialog(StringResources.wp7_drive_download_voice_go_online_dlg, NavigateToVoiceListPage);
                return;
            }

            NavigateToVoiceListPage();
        }

        private void OnOnlineItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/OnlineConnectionPage.xaml");
        }

        private void OnSpeedLimitItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/SpeedLimitSettingsPage.xaml");
        }

        private void OnUnitsItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/UnitsSettingsPage.xaml");
        }

        private void OnRouteSettingsItemClicked(object sender, RoutedEventArgs e)
        {
            // The guidance mode is turned into text by string concatenation and sent as the
            // ShowSaveAsDefaults query value.
            string uri = "/Pages/RouteSettingsPage.xaml?ShowSaveAsDefaults=" + ApplicationModel.Instance.GuidanceMode;
            NavigationHelper.Navigate(uri);
        }

        private void OnMapOptionsItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MapOptions/MapOptionsPage.xaml");
        } 

        private void OnClearHistoryItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/ClearHistoryPage.xaml");
        }

        private void OnLocationItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/LocationSettingsPage.xaml");
        }

        private void OnGPSPowerSavingItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/GPSPowerSavingPage.xaml");
        }

        private void OnMyRouteItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MyRouteSettingsPage.xaml");
        }

        private void OnNavigationLicenseItemClick(object sender, RoutedEventArgs e)
        {
            // The core page is chosen only when the license is global and partial navigation is
            // switched off. When partial navigation is allowed, even a global license goes to the
            // full license page.
            bool isGlobalLicense = LicenseHelper.IsGlobalLicense(license) && 
                !FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.AllowPartiallyNavigation);

            string uri = isGlobalLicense ? 
                "/Pages/NavigationLicenseCorePage.xaml" : 
                "/Pages/NavigationLicensePage.xaml";
            
            NavigationHelper.Navigate(uri);
        }

    #endregion

        #region Page Event Handlers

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Summaries are rebuilt on each arrival, so changes made on a detail page show up when
            // the user navigates back here.
            LoadListItemsState();

            //If we are comming back from tombstonning it is enought to apply saved values instead of apply default behavior
            if (settingsPage.ComingBackFromTombstoning)
            {
                settingsPage.PageScrollableContainer.LoadStateFrom(settingsPage.PageState);
            }

            // Subscribed here and removed in OnNavigatedFrom, so the voice summary updates only
            // while the page is shown. Each visit adds one subscription, and leaving removes it.
            voice.CatalogDownloadFinished += OnVoiceCatalogDownloadFinished;
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            // Scroll state is written to PageState on every exit, but OnNavigatedTo reads it back
            // only after tombstoning.
            settingsPage.PageScrollableContainer.SaveStateTo(settingsPage.PageState);

            voice.CatalogDownloadFinished -= OnVoiceCatalogDownloadFinished;
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Keeps the scroll container's layout in step with the device orientation.
            settingsPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Feature switches only ever collapse items here and none is set back to visible. Each
        /// Load method after that fills the text of one item from its own setting.
        /// </summary>
        private void LoadListItemsState()
        {
            bool isOfflineMode = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.OfflineMode);
            bool isSpeedWarnerFeatureEnabled = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.SpeedLimitWarner);
            bool isRouteSettingsEnabled = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.RouteSettingsInSettings);

            if (!isOfflineMode)
            {
                settingsPage.SetOnlineCheckBoxVisibility(Visibility.Collapsed);
            }

            if (!isSpeedWarnerFeatureEnabled)
            {
                settingsPage.SetSpeedLimitItemVisibility(Visibility.Collapsed);
            }

            if (!isRouteSettingsEnabled)
            {
                settingsPage.SetRouteSettingsItemVisbility(Visibility.Collapsed);
            }

            LoadSpeedLimitItemState();
            LoadNavigationVoiceItemState();
            LoadUnitsItemState();
            LoadRouteSettingsState();
            LoadGPSPowerSavingItemState();
            LoadMyRouteItemState();
            LoadNavigationLicenseItem();

            LoadOnlineState();
            LoadLocationItemState();            
        }

        private void LoadSpeedLimitItemState()
        {
            string subItem = guidanceSettings.SpeedWarnerEnabled ?
                StringResources.wp7_drive_speed_limit_alert_on_subitem :
                StringResources.wp7_drive_speed_limit_alert_off_subitem;

            settingsPage.SetSpeedLimitItem(subItem);
        }

        private void LoadNavigationVoiceItemState()
        {
            // The stored voice id may match no voice. GetVoiceById then yields null, and the item
            // shows the none text.
            int voiceId = guidanceSettings.NavigationVoice;
            IVoice voice = this.voice.GetVoiceById(voiceId);

            string subItem = null;

            if (voice == null)
            {
                subItem = StringResources.wp7_drive_voice_none;
            }
            else
            {
                // The summary is the localized language and the voice type joined by a hyphen, as
                // in "language - type".
                var description = new StringBuilder();

                string language = VoiceHelper.GetLocalizedLanguage(voice);
                description.Append(language);

                description.Append(" - ");

                string type = VoiceHelper.GetLocalizedType(voice);
                description.Append(type);

                subItem = description.ToString();
            }

            settingsPage.SetVoiceItem(subItem);
        }

        private void LoadUnitsItemState()
        {
            string unitName = "";
            string unitNameImage = "";

            // A unit value other than these three cases leaves both strings empty. The label is
            // then blank and the image URI is just the folder path.
            switch (appSettings.Unit)
            {
                case UnitSystem.Metric:
                    unitName = StringResources.wp7_drive_units_metric_subitem;
                    unitNameImage = "units_metric.png";
                    break;

                case UnitSystem.ImperialUK:
                    unitName = StringResources.wp7_drive_units_imperial_uk_subitem;
                    unitNameImage = "units_UK.png";
                    break;

                case UnitSystem.ImperialUS:
                    unitName = StringResources.wp7_drive_units_imperial_us_subitem;
                    unitNameImage = "units_US.png";
                    break;
            }

            // For ImperialUK this gives /Assets/Images/ListIcons/units_UK.png.
            Uri path = GetImageUri(IMAGE_PATH + unitNameImage);
            
            settingsPage.SetUnitItem(unitName, path);
        }

        private void LoadRouteSettingsState()
        {
            IRouteSettingsService routeSettings = ApplicationContext.Services.RouteSettings;
            // Each allowed option is appended with a trailing comma and space, so the list always
            // comes out in this fixed order.
            string subItem = string.Empty;

            if (routeSettings.AllowFerries)
            {
                subItem = subItem + StringResources.wp7_drive_route_settings_ferries_item + ", ";
            }

            if (routeSettings.AllowMotorways)
            {
                subItem = subItem + StringResources.wp7_drive_route_settings_motorways_item + ", ";
            }

            if (routeSettings.AllowRailFerries)
            {
                subItem = subItem + StringResources.wp7_drive_route_settings_motorailtrains_item + ", ";
            }

            if (routeSettings.AllowTollRoads)
            {
                subItem = subItem + StringResources.wp7_drive_route_settings_tollroads_item + ", ";
            }

            if (routeSettings.AllowTunnels)
            {
                subItem = subItem + StringResources.wp7_drive_route_settings_tunnels_item + ", ";
            }

            if (routeSettings.AllowUnpavedRoads)
            {
                subItem = subItem + StringResources.wp7_drive_route_settings_unpavedroads_item + ", ";
            }

            // Drops the last two characters, which are the final comma and space. For example, "A,
            // B, " becomes "A, B". The length check is needed because when no option is allowed
            // the string is empty, and Substring(0, -2) would throw.
            if (subItem.Length > 0)
            {
                subItem = subItem.Substring(0, subItem.Length - 2);
            }
            
            settingsPage.SetRouteSettingsItem(subItem);
        }

        private void LoadGPSPowerSavingItemState()
        {
            string subItem = appSettings.GPSPowerSavingEnabled ?
                StringResources.wp7_drive_GPS_power_saving_on_subitem :
                StringResources.wp7_drive_GPS_power_saving_off_subitem;

            settingsPage.SetGPSPowerSavingItem(subItem);
        }

        private void LoadMyRouteItemState()
        {
            // The MyRoute item gets its on/off text. It is shown only when the availability
            // service reports support, and it is disabled while the app is in MyRoute assistance
            // mode.
            var subItem = appSettings.MyRouteUserEnabled
                ? StringResources.WP_Drive_MyCommute_Activated
                : StringResources.WP_Drive_MyCommute_Deactivated;
            this.settingsPage.SetMyRouteItem(subItem);

            // setup visibility
            var itemVisibility = ApplicationContext.Services.MyRouteAvailability.IsSupported
                ? Visibility.Visible
                : Visibility.Collapsed;
            this.settingsPage.SetMyRouteItemVisibility(itemVisibility);

            // setup availability
            this.settingsPage.SetMyRouteItemEnabled(!ApplicationModel.Instance.MyRouteAssistanceMode);
        }

        private void LoadNavigationLicenseItem()
        {
            // The license text depends only on whether the license is global. The
            // partial-navigation switch used in the click handler does not affect it.
            string subItem = LicenseHelper.IsGlobalLicense(license) ? 
                StringResources.wp_drive_settings_NavigationLicense_text_5 : 
                StringResources.wp_drive_settings_licence_status_1;

            settingsPage.SetNavigationLicenseItem(subItem);
        }

        private void LoadOnlineState()
        {
            UpdateOnlineItem();
        }

        private void LoadLocationItemState()
        {
            string subItem = appSettings.LocationEnabled ?
                StringResources.wp7_drive_location_turned_on_subitem :
                StringResources.wp7_drive_location_turned_off_subitem;

            settingsPage.SetLocationItem(subItem);
        }

        private void UpdateOnlineItem()
        {
            // The text and the icon are both chosen from appSettings.Online, so they describe the
            // same state.
            string subItem = appSettings.Online ?
                StringResources.wp7_drive_online_subitem :
                StringResources.wp7_drive_offline_subitem;

            string imageName = appSettings.Online ?
                "connection.png" :
                "connection_offline.png";

            Uri path = GetImageUri(IMAGE_PATH + imageName);
            
            settingsPage.SetOnlineItem(subItem, path);
        }

        /// <summary>
        /// Raised by the voice service when a catalog download ends. The voice summary is rebuilt
        /// so it matches the catalog as it now stands.
        /// </summary>
        private void OnVoiceCatalogDownloadFinished(object sender, IInstallationEventArgs e)
        {
            LoadNavigationVoiceItemState();
        }

        /// <summary>
        /// The page owns the dialog; the action is passed through unchanged for the page to run.
        /// </summary>
        private void ShowGoOnlineDialog(string message, Action action)
        {
            settingsPage.ShowGoOnlineDialog(message, action);
        }

        private void NavigateToVoiceListPage()
        {
            NavigationHelper.Navigate("/Pages/VoiceListPage.xaml");
        }

        private Uri GetImageUri(string path)
        {
            // The icon paths start with a slash and have no scheme, so they need UriKind.Relative;
            // UriKind.Absolute would make the constructor throw UriFormatException.
            return new Uri(path, UriKind.Relative);
        }

        #endregion
    }
}
