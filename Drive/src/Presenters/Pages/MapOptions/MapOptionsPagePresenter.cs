/*
 * Presents the map options list. It reads map, guidance and traffic settings from the application
 * services and pushes each item's state into the page through IMapOptionsPage: checkbox value,
 * subtitle text, icon and visibility. Setup stores the services and subscribes to the page's item
 * events, and it must run first because every handler uses those fields. Each navigation to the
 * page reloads every item, so values changed on the sub-pages show on return. Checkbox items save
 * the new value and reload only their own item; the other items open a dedicated settings page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.Framework;
using Drive.FrameworkExtensions;
using Drive.Pages.MapOptions.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Presenters.Pages.MapOptions
{
    public class MapOptionsPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Folder prefix for item icons, joined with a file name, e.g. "/ListIcons/" + "3d.png"
        /// gives "/ListIcons/3d.png".
        /// </summary>
        private const string IMAGE_PATH = "/ListIcons/";
        private IMapOptionsPage mapOptionsPage;
        private IMapSettingsService mapSettings;
        private IGuidanceSettingsService guidanceSettings;
        private ITrafficSettingsService trafficSettings;

        public override void Setup(IPage page)
        {
            mapOptionsPage = (IMapOptionsPage)page;
            mapSettings = ApplicationContext.Services.MapSettings;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            trafficSettings = ApplicationContext.Services.TrafficSettings;

            mapOptionsPage.TrafficFlowsClick += OnTrafficFlowsClick;
            mapOptionsPage.LandmarksClick += OnLandmarksClicked;
            mapOptionsPage.MapColorsClick += OnMapColorsClicked;
            mapOptionsPage.MapOrientationClick += OnMapOrientationClicked;
            mapOptionsPage.ManageMapsClick += OnManageMapsClicked;
            mapOptionsPage.FavoritesOnMapClick += OnFavoritesOnMapClicked;
            mapOptionsPage.AutoZoomClick += OnAutoZoomClicked;
            mapOptionsPage.PoiCategoriesClick += OnPoiCategoriesClicked;
            // NavigatedTo is the only trigger for the full reload; Setup itself loads nothing onto
            // the page.
            page.NavigatedTo += OnNavigatedTo;
        }

        private void LoadListItemsState()
        {
            LoadLandmarksState();
            LoadMapColorsState();
            LoadMapOrientationState();
            LoadFavoritesOnMapState();
            LoadAutoZoomState();
            LoadPoiCategoriesState();
            LoadTrafficFlowState();
        }

        private void LoadTrafficFlowState()
        {
            var trafficEnabled = trafficSettings.TrafficEnabled;
            var trafficStatus = trafficEnabled
                                    ? StringResources.wp_drive_mapSettings_trafficFlowsStatusOn_a11
                                    : StringResources.wp_drive_mapSettings_trafficFlowsStatusOff_a12;
            mapOptionsPage.SetTrafficFlowsItemSubtitle(trafficStatus);
        }

        private void LoadLandmarksState()
        {
            // When the Landmarks feature is off, the checkbox value and text are never set. Only
            // the visibility call below runs, and it runs in both cases.
            var isVisible = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.Landmarks);
            if (isVisible)
            {
                var landmarksOn = mapSettings.Landmarks;
                var statusText = landmarksOn ? StringResources.WP_Drive_Settings_Landmarks_Shown : StringResources.WP_Drive_Settings_Landmarks_Hidden;
                mapOptionsPage.SetLandmarksCheckBox(landmarksOn, statusText);
            }
            mapOptionsPage.SetLandmarksCheckBoxVisible(isVisible);
        }

        private void LoadMapColorsState()
        {
            string subtitleText;
            var imageUri = "";
            // Picks the subtitle and icon from the day/night mode, e.g. Night gives the night
            // subtitle and "/ListIcons/nightmode.png". Any other mode value leaves the subtitle
            // blank.
            switch (mapSettings.DayNightMode)
            {
                case DayNightModes.Day:
                    subtitleText = StringResources.wp7_drive_day_subitem;
                    imageUri = IMAGE_PATH + "daymode.png";
                    break;
                case DayNightModes.Night:
                    subtitleText = StringResources.wp7_drive_night_subitem;
                    imageUri = IMAGE_PATH + "nightmode.png";
                    break;
                case DayNightModes.Auto:
                    subtitleText = StringResources.wp7_drive_auto_subitem;
                    imageUri = IMAGE_PATH + "automatic.png";
                    break;
                default:
                    subtitleText = "";
                    break;
            }
            var image = FwUtils.GetBitmapImage(imageUri);
            mapOptionsPage.SetMapColorsItem(subtitleText, image);
        }

        private void LoadMapOrientationState()
        {
            string titleText;
            var imageUri = "";
            // North-up tracking takes precedence over the 3D flag, so with both set the item shows
            // north-up. Only when north-up is off does Perspective3D choose between the 3D and 2D
            // track-up texts. MapOrientationsPagePresenter uses the same precedence for its
            // selection.
            if (guidanceSettings.NorthUpTracking)
            {
                titleText = StringResources.WP8_Drive_Settings_Map_options_Radio_North_up;
                imageUri = IMAGE_PATH + "north_up.png";
            }
            else if (mapSettings.Perspective3D)
            {
                titleText = StringResources.wp7_drive_3d_tgl;
                imageUri = IMAGE_PATH + "3d.png";
            }
            else
            {
                titleText = StringResources.wp_drive_compass_2DTrack;
                imageUri = IMAGE_PATH + "2d.png";
            }
            var image = FwUtils.GetBitmapImage(imageUri);
            mapOptionsPage.SetMapOrientationItem(titleText, image);
        }

        private void LoadFavoritesOnMapState()
        {
            var favoritesOn = mapSettings.ShowFavoritesOnMap;
            var statusText = favoritesOn ? StringResources.WP_Drive_Settings_Fav_Shown : StringResources.WP_Drive_Settings_Fav_Hidden;
            mapOptionsPage.SetFavoritesOnMapCheckBox(favoritesOn, statusText);
        }

        private void LoadAutoZoomState()
        {
            var autoZoomOn = mapSettings.AutoZoom;
            var statusText = autoZoomOn ? StringResources.WP_Drive_Settings_AutoZoom_TurnedOn : StringResources.WP_Drive_Settings_AutoZoom_TurnedOff;
            mapOptionsPage.SetAutoZoomCheckBox(autoZoomOn, statusText);
        }

        private void LoadPoiCategoriesState()
        {
            // As with landmarks, the subtitle is only computed when the feature is on, while
            // visibility is always set.
            var isVisible = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.PoiCategories);
            if (isVisible)
            {
                var allSelectedPoiCategoryTitles = "";
                var list = new List<string>();
                foreach (var poiCategoryBundle in mapSettings.PoiCategories)
                {
                    list.Add(PoiCategoryHelper.GetPoiCategoryBundleTitle(poiCategoryBundle));
                }
                // Titles are sorted and joined with ", ", e.g. "Parking" and "Fuel" give "Fuel,
                // Parking". The count check is needed because Aggregate without a seed throws on
                // an empty sequence, so no selected categories gives an empty subtitle instead.
                allSelectedPoiCategoryTitles = list.Count > 0 ? list.OrderBy(x => x).Aggregate((a, b) => a + ", " + b) : "";
                mapOptionsPage.SetPoiCategoriesItem(allSelectedPoiCategoryTitles);
            }
            mapOptionsPage.SetPoiCategoryItemVisible(isVisible);
        }

        /// <summary>
        /// Navigation handlers only open the sub-page. The value chosen there appears here through
        /// the NavigatedTo reload on return.
        /// </summary>
        private void OnTrafficFlowsClick(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MapOptions/TrafficFlowsSettingsPage.xaml");
        }

        private void OnLandmarksClicked(object sender, RoutedEventArgs e)
        {
            // The sender is the checkbox that raised the click, and its IsChecked is saved to
            // settings. The item is then reloaded from settings, so the status text follows the
            // stored value rather than the control.
            var checkox = sender as CheckBox;
            var isChecked = checkox.IsChecked.Value;
            mapSettings.Landmarks = isChecked;
            LoadLandmarksState();
        }

        private void OnMapColorsClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MapOptions/MapColorsSettingsPage.xaml");
        }

        private void OnMapOrientationClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MapOptions/MapOrientationsPage.xaml");
        }

        private void OnManageMapsClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MapOptions/ManageMapsPage.xaml");
        }

        private void OnFavoritesOnMapClicked(object sender, RoutedEventArgs e)
        {
            // Same pattern as landmarks: store the checkbox value, then redraw the favorites item
            // from settings.
            var checkox = sender as CheckBox;
            var isChecked = checkox.IsChecked.Value;
            mapSettings.ShowFavoritesOnMap = isChecked;
            LoadFavoritesOnMapState();
        }

        private void OnAutoZoomClicked(object sender, RoutedEventArgs e)
        {
            // Same pattern: store the auto-zoom value, then redraw that item from settings.
            var checkox = sender as CheckBox;
            var isChecked = checkox.IsChecked.Value;
            mapSettings.AutoZoom = isChecked;
            LoadAutoZoomState();
        }

        private void OnPoiCategoriesClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MapOptions/PoiCategoryPage.xaml");
        }

        /// <summary>
        /// Runs on first display and on every return from a sub-page, refreshing all items at once.
        /// </summary>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            LoadListItemsState();
        }
    }
}
