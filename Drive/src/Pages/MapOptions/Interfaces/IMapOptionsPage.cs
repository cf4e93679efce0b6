/*
 * Map options view contract. It has eight click events, one per option, and setters that push each
 * option's checked state or subtitle, with an image for colours and orientation. The landmarks and
 * POI category items can be hidden, and the go-online dialog takes the caller's action. It does
 * not extend IPage.
 */
using System.Windows;
using System.Windows.Media;

namespace Drive.Pages.MapOptions.Interfaces
{
    public interface IMapOptionsPage
    {
        event RoutedEventHandler TrafficFlowsClick;
        event RoutedEventHandler LandmarksClick;
        event RoutedEventHandler MapColorsClick;
        event RoutedEventHandler MapOrientationClick;
        event RoutedEventHandler ManageMapsClick;
        event RoutedEventHandler FavoritesOnMapClick;
        event RoutedEventHandler AutoZoomClick;
        event RoutedEventHandler PoiCategoriesClick;

        void SetLandmarksCheckBox(bool isChecked, string subtitle);
        void SetMapColorsItem(string subtitle, ImageSource bitmapImage);
        void SetMapOrientationItem(string subtitle, ImageSource bitmapImage);
        void SetFavoritesOnMapCheckBox(bool isChecked, string subtitle);
        void SetAutoZoomCheckBox(bool isChecked, string subtitle);
        void SetPoiCategoriesItem(string subtitle);
        void SetTrafficFlowsItemSubtitle(string subtitle);
        /// <summary>
        /// Only landmarks and POI categories can be hidden through this contract.
        /// </summary>
        void SetLandmarksCheckBoxVisible(bool visible);
        void SetPoiCategoryItemVisible(bool visible);
        void ShowGoOnlineDialog(System.Action action);

        /// <summary>
        /// The only member a caller can read back; it is a plain flag with getter and setter.
        /// </summary>
        bool IsOpeningManageMaps { get; set; }
    }
}
