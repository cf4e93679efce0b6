/*
 * Presents the route settings page by binding its six road-type check boxes and its optimization
 * item to the shared route settings service. Setup copies the stored values into the check boxes
 * and then derives each item's subtitle and icon from its checked state. Each click writes the new
 * value straight to the service and redraws only that item. The optimization item just opens
 * another page, and its subtitle is refreshed each time this page is navigated to. Leaving the
 * page by navigation or back saves the settings as defaults, but only while the save-as-defaults
 * check box is checked; the query string decides that box's visibility and initial state.
 */
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Drive.Utils.Analytics.Events;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Device.Location;
using System.Net.NetworkInformation;
using Drive.Common.Assets.i18n;

namespace Drive.Presenters.Pages {
    public class RouteSettingsPagePresenter : ApplicationPagePresenter {
        /// <summary>
        /// Root folder of the list icons; GetImage appends the icon name, an optional "_inactive"
        /// suffix and ".png".
        /// </summary>
        private const string ICONS_FOLDER = "/Assets/Images/RouteOptions/ListIcons/";

        private IRouteSettingsPage routeSettingsPage;
        private IRouteSettingsService routeSettings;

        /// <see cref="Drive.Presenters.Pages.PagePresenter.Setup"/>
        public override void Setup(IPage page) {
            // The cast throws if the page does not implement IRouteSettingsPage; the service is
            // fetched once here and reused by every handler.
            routeSettingsPage = (IRouteSettingsPage) page;
            routeSettings = ApplicationContext.Services.RouteSettings;

            // Page events
            routeSettingsPage.NavigatedTo += OnNavigatedTo;
            routeSettingsPage.NavigatedFrom += OnNavigatedFrom;
            routeSettingsPage.BackKeyPress += OnBackKeyPress;
            
            // Page controls
            SubscribeToEvents();

            // Check box states are filled first, because UpdateAllItems, called at the end of
            // LoadSettings, derives subtitles and icons from them.
            LoadSettings();
            UpdateSaveAsDefaultsItem();
        }

        private void SubscribeToEvents() {
            routeSettingsPage.OptimizationControl.Click += OnRouteOptimizationClicked;

            routeSettingsPage.MotorwaysControl.Click += OnMotorwaysClick;
            routeSettingsPage.TollRoadsControl.Click += OnTollRoadsClick;
            routeSettingsPage.FerriesControl.Click += OnFerriesClick;
            routeSettingsPage.TunnelsControl.Click += OnTunnelsClick;
            routeSettingsPage.RailFerriesControl.Click += OnRailFerriesClick;
            routeSettingsPage.UnpavedRoadsControl.Click += OnUnpavedRoadsClick;
        }

        private void LoadSettings() {
            // Load route settings
            routeSettingsPage.MotorwaysControl.IsChecked = this.routeSettings.AllowMotorways;
            routeSettingsPage.TollRoadsControl.IsChecked = this.routeSettings.AllowTollRoads;
            routeSettingsPage.FerriesControl.IsChecked = this.routeSettings.AllowFerries;
            routeSettingsPage.TunnelsControl.IsChecked = this.routeSettings.AllowTunnels;
            routeSettingsPage.RailFerriesControl.IsChecked = this.routeSettings.AllowRailFerries;
            routeSettingsPage.UnpavedRoadsControl.IsChecked = this.routeSettings.AllowUnpavedRoads;

            UpdateAllItems();
        }

        /// <summary>
        /// Maps the service's route type to a localized subtitle; any other route type leaves
        /// subtitle null, so the item shows no subtitle.
        /// </summary>
        private void UpdateOptimizationItem() {
            string subtitle = null;
            switch (routeSettings.RouteType) {
                case Nokia.CALTATO.TRouteType.TR_ECONOMIC:
                    subtitle = StringResources.wp_drive_RouteSettings_economic;
                    break;

                case Nokia.CALTATO.TRouteType.TR_FASTEST:
                    subtitle = StringResources.wp_drive_RouteSettings_faster;
                    break;

                case Nokia.CALTATO.TRouteType.TR_SHORTEST:
                    subtitle = StringResources.wp_drive_RouteSettings_shorter;
                    break;
            }

            routeSettingsPage.OptimizationControl.SubTitle = subtitle;
        }

        /// <summary>
        /// The item is visible and unchecked only when "ShowSaveAsDefaults" parses as true. A
        /// missing, false or unparsable value hides it and checks it. Example:
        /// ShowSaveAsDefaults=True is shown and unchecked, while ShowSaveAsDefaults=yes fails
        /// TryParse and is hidden and checked. A hidden item therefore still saves defaults on
        /// leaving, and a shown one saves only if the user checks it.
        /// </summary>
        private void UpdateSaveAsDefaultsItem() {
            bool visible;
            bool value;

            if (routeSettingsPage.NavigationContext.QueryString.ContainsKey("ShowSaveAsDefaults")) {
                if (Boolean.TryParse(routeSettingsPage.NavigationContext.QueryString["ShowSaveAsDefaults"], out visible)) {
                    value = !visible;
                } else {
                    visible = false;
                    value = true;
                }
            } else {
                visible = false;
                value = true;
            }

            routeSettingsPage.SaveAsDefaultsControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            routeSettingsPage.SaveAsDefaultsControl.IsChecked = value;
        }

        /// <summary>
        /// A null or unchecked state counts as disabled. The resource key joins the section key and
        /// the state: TollRoads checked looks up wp_drive_RouteSettings_TollRoads_Enabled.
        /// </summary>
        private void UpdateItem(CheckBoxListItem item, string iconName, string subtitleKey) {
            bool active = item.IsChecked.GetValueOrDefault() && item.IsChecked.HasValue;
            string stringKeyName = active ? "Enabled" : "Disabled";
            string key = String.Format("wp_drive_RouteSettings_{0}_{1}", subtitleKey, stringKeyName);
            string stringResource = StringResources.ResourceManager.GetString(key);

            // A missing or empty resource falls back to the Motorways text for the same state
            // rather than leaving the subtitle empty.
            if (String.IsNullOrEmpty(stringResource)) {
                // fallback to Motorways
                stringResource = active ? StringResources.wp_drive_RouteSettings_Motorways_Enabled : StringResources.wp_drive_RouteSettings_Motorways_Disabled;
            }

            item.SubTitle = stringResource;
            item.ImageSource = GetImage(iconName, active);
        }

        /// <summary>
        /// Each control is paired with its icon name and subtitle key; the click handlers below
        /// repeat the same pairs, so renaming an asset means changing both places.
        /// </summary>
        private void UpdateAllItems() {
            UpdateItem(routeSettingsPage.MotorwaysControl, "highways", "Motorways");
            UpdateItem(routeSettingsPage.TollRoadsControl, "tollroads", "TollRoads");
            UpdateItem(routeSettingsPage.FerriesControl, "ferries", "Ferries");
            UpdateItem(routeSettingsPage.TunnelsControl, "tunnels", "Tunnels");
            UpdateItem(routeSettingsPage.RailFerriesControl, "motorails", "MotorailTrains");
            UpdateItem(routeSettingsPage.UnpavedRoadsControl, "unpaved_road", "UnpavedRoads");
        }

        private ImageSource GetImage(string iconName, bool active) {
            // Example: "ferries" inactive gives
            // /Assets/Images/RouteOptions/ListIcons/ferries_inactive.png as a relative URI.
            string resource = ICONS_FOLDER + iconName + (active ? "" : "_inactive") + ".png";
            return new BitmapImage(new System.Uri(resource, UriKind.Relative));
        }        

        private void OnMotorwaysClick(object sender, RoutedEventArgs e) {
            // The sender must be the CheckBoxListItem this handler was attached to; any other type
            // makes checkBox null and the next line throws.
            var checkBox = sender as CheckBoxListItem;

            bool allowMotorways = checkBox.IsChecked.GetValueOrDefault() && checkBox.IsChecked.HasValue;
            this.routeSettings.AllowMotorways = allowMotorways;

            UpdateItem(checkBox, "highways", "Motorways");            
        }        

        private void SaveAsDefaults() {
            // IsChecked.Value throws on a null state; UpdateSaveAsDefaultsItem sets it to true or
            // false during Setup.
            if (routeSettingsPage.SaveAsDefaultsControl.IsChecked.Value) {
                this.routeSettings.SaveAsDefaults();
            }
        }

        private void OnTollRoadsClick(object sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBoxListItem;

            bool allowTollRoads = checkBox.IsChecked.GetValueOrDefault() && checkBox.IsChecked.HasValue;
            this.routeSettings.AllowTollRoads = allowTollRoads;

            UpdateItem(checkBox, "tollroads", "TollRoads");
        }        

        private void OnFerriesClick(object sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBoxListItem;

            bool allowFerries = checkBox.IsChecked.GetValueOrDefault() && checkBox.IsChecked.HasValue;
            this.routeSettings.AllowFerries = allowFerries;

            UpdateItem(checkBox, "ferries", "Ferries");
        }        

        private void OnTunnelsClick(object sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBoxListItem;

            bool allowTunnels = checkBox.IsChecked.GetValueOrDefault() && checkBox.IsChecked.HasValue;
            this.routeSettings.AllowTunnels = allowTunnels;

            UpdateItem(checkBox, "tunnels", "Tunnels");
        }        

        private void OnRailFerriesClick(object sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBoxListItem;

            bool allowRailFerries = checkBox.IsChecked.GetValueOrDefault() && checkBox.IsChecked.HasValue;
            this.routeSettings.AllowRailFerries = allowRailFerries;

            UpdateItem(checkBox, "motorails", "MotorailTrains");
        }        

        private void OnUnpavedRoadsClick(object sender, RoutedEventArgs e) {
            var checkBox = sender as CheckBoxListItem;

            bool allowUnpavedRoads = checkBox.IsChecked.GetValueOrDefault() && checkBox.IsChecked.HasValue;
            this.routeSettings.AllowUnpavedRoads = allowUnpavedRoads;
            UpdateItem(checkBox, "unpaved_road", "UnpavedRoads");
        }

        private void OnRouteOptimizationClicked(object sender, RoutedEventArgs e) {
            // The route type is changed on the other page; this item's subtitle is refreshed by
            // OnNavigatedTo when the user comes back.
            NavigationHelper.Navigate("/Pages/RouteOptimizationPage.xaml");
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e) {
            UpdateOptimizationItem();
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e) {
            // Leaving in any navigation saves the defaults if the box is checked.
            this.SaveAsDefaults();
        }

        private void OnBackKeyPress(object sender, CancelEventArgs e) {
            // The back press is not cancelled here, so it only adds a save before the page closes.
            this.SaveAsDefaults();
        }
    }
}
