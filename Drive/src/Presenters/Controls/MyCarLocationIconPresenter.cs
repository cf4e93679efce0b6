/*
 * Places a car-location pin on the map through the map presenter and keeps it at the model's car
 * location. The icon is created once in the constructor, with an image chosen by screen
 * resolution. After that, every PropertyChanged from the model moves the icon to the car location,
 * as long as that location is set and known. Terminate detaches the model handler, and from then
 * on the icon no longer follows the model.
 */
using System.Device.Location;
using System.Windows;

using Nokia.CALTATO;

using Drive.Entities;

using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Utils;
using Drive.Controls;

namespace Drive.Presenters.Controls
{
    public class MyCarLocationIconPresenter : IMyCarLocationIconPresenter
    {
        /// <summary>
        /// CreateIcon fills {0} with a resolution suffix; for example, WVGA gives
        /// map_pin_blue_WVGA_carlocation_select.png.
        /// </summary>
        private const string ICON_PATH = "Assets/Images/MyCarLocation/map_pin_blue_{0}_carlocation_select.png";

        private readonly IRichMapPresenter mapPresenter;

        private MyCarLocationModel model;
        private IMapIcon mapIcon;

        public Windows.Foundation.Size IconSize
        {
            get { return mapIcon.IconSize; }
        }

        public MyCarLocationIconPresenter(IRichMapPresenter mapPresenter, MyCarLocationModel myCarLocationModel)
        {
            this.mapPresenter = mapPresenter;
            this.model = myCarLocationModel;
                
            // The icon has to exist before the handler is attached, because OnPropertyChanged
            // writes straight to mapIcon.
            CreateIcon();

            this.model.PropertyChanged += OnPropertyChanged;
        }

        #region public API

        /// <summary>
        /// Reacts to every property name, not one in particular. A null or unknown car location
        /// leaves the icon where it already is.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (model.CarLocation != null && !model.CarLocation.IsUnknown)
            {
                mapIcon.Location = GeoHelper.ToNMAACoordinates(model.CarLocation);
            }
        }

        public void Terminate()
        {
            model.PropertyChanged -= OnPropertyChanged;
        }

        #endregion

        #region private API

        private void ShowIcon()
        {
            mapIcon.Visible = true;
        }

        private void ClearIcon()
        {
            if (mapIcon != null)
            {
                mapPresenter.RemoveIcon(mapIcon);
            }
        }

        private void CreateIcon()
        {
            string screenResolutionPostfix;
            // Any resolution without its own case falls through to the WXGA image.
            switch (ScreenResolutionHelper.CurrentResolution)
            {
                case ScreenResolution.WVGA:
                    screenResolutionPostfix = "WVGA";
                    break;
                case ScreenResolution.HD1080p:
                    screenResolutionPostfix = "1080p";
                    break;
                case ScreenResolution.CHAKRA:
                    screenResolutionPostfix = "CHAKRA";
                    break;
                default:
                    screenResolutionPostfix = "WXGA";
                    break;
            }

            string path = string.Format(ICON_PATH, screenResolutionPostfix);
            // Uses the car location as it is at construction, without the known-location check
            // that OnPropertyChanged applies.
            mapIcon = mapPresenter.AddIcon(model.CarLocation, path);
            mapIcon.AnchorPoint = CategoryImageHelper.GetAnchorPoint();
            // The z-order comes from the same app resource that favorite POI icons use.
            mapIcon.ZIndex = (uint)AppResources.Get<int>("UI_ZIndex_FavoritePoiIcon");
        }

        #endregion
    }
}
