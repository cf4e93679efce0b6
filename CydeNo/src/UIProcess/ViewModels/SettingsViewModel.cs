/*
 * Exposes the app's map and user settings as bindable properties on a view model. Each getter
 * reads the current value from the SettingsService.Current singleton, and each setter writes it
 * back and raises a change notification under the property's name. Some setters have side effects:
 * toggling positioning also starts or stops the map's location source, and changing units
 * refreshes the shown distances.
 */
using Windows.Storage;
using Windows.Storage.Streams;
using System.Security;
using CydeNo.OneWorld;
using CydeNo.Services;
using Windows.ApplicationModel.Core;
using System.Windows;
using Microsoft.Phone.Tasks;
using CydeNo.UIComponents.Helper;
using CydeNo.Extensions;
using static HERE.Account.Phone.AccountManager;

namespace CydeNo.UIProcess.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        public bool? ShowZoomControls
        {
            get
            {
                return ((BasicMapSettings)SettingsService.Current.SdkSettings).IsZoomControlVisible;
            }
            set
            {
                // A null value changes nothing: the stored setting stays as it is and no change
                // notification is raised.
                if (value == null)
                    return;

                ((BasicMapSettings)SettingsService.Current.SdkSettings).SetIsZoomControlVisible(value.Value, null);
                this.OnPropertyChanged("ShowZoomControls");
            }
        }

        public bool? PositioningEnabled
        {
            get
            {
                return SettingsService.Current.ApplicationSettings.IsUserPositioningEnabled;
            }
            set
            {
                if (value == null)
                    return;

                SettingsService.Current.ApplicationSettings.IsUserPositioningEnabled = value.Value;

                // The location source is started or stopped right after the flag is stored, so the
                // map's positioning matches the new setting at once.
                if (value.Value)
                {
                    MapService.Current.MapControl.LocationSource.Start();
                }
                else
                {
                    MapService.Current.MapControl.LocationSource.Stop();
                }

                // Only enabling positioning runs the LocationHelper check; disabling skips it.
                if (value == true)
                {
                    LocationHelper.CheckPositioningEnabled(true, true);
                }

                this.OnPropertyChanged("PositioningEnabled");
            }

        }

        public bool? FavoritesOnMapEnabled
        {
            get
            {
                return SettingsService.Current.ApplicationSettings.FavoritesOnMapEnabled;
            }
            set
            {
                if (value == null)
                    return;

                SettingsService.Current.ApplicationSettings.FavoritesOnMapEnabled = value.Value;

                this.OnPropertyChanged("FavoritesOnMapEnabled");
            }
        }

        public bool? AutoSyncFavoritesEnabled
        {
            get
            {
                return SettingsService.Current.ApplicationSettings.AutoSyncFavoritesEnabled;
            }
            set
            {
                if (value == null)
                    return;

                SettingsService.Current.ApplicationSettings.AutoSyncFavoritesEnabled = value.Value;

                this.OnPropertyChanged("AutoSyncFavoritesEnabled");
            }
        }

        /// <summary>
        /// This property has no setter and raises no notification, so its value is taken whenever
        /// the binding reads it. Any value of IsUnsupportedRegion other than true gives Visible.
        /// </summary>
        public Visibility AutoSyncFavoritesVisibility
        {
            get
            {
                if (AccountService.IsUnsupportedRegion == true)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
                
            }
        }
            
        public int Units
        {
            get
            {
                return RegistryExtensions.GetRegionUnits((IMapSettings)SettingsService.Current.SdkSettings);
            }
            set
            {
                // Unlike the nullable properties, this setter has no guard, so any int is passed
                // straight to the SDK settings.
                RegistryExtensions.SetRegionUnits(SettingsService.Current.SdkSettings, value);

                //trigger updating distances in Places element instances
                PlacesHelper.TriggerDistancesUpdate();

                this.OnPropertyChanged("Units");
            }
        }

        public bool EnableClearHistoryButton
        {
            get
            {
                // True when either store has entries. For example, an empty search history with
                // one recent place still gives true.
                return (PlaceService.SearchHistory.GetSearchHistoryLength() > 0) ||
                       (PlaceService.Current.GetRecentPlaces().Count > 0);
            }
        }
    }
}
