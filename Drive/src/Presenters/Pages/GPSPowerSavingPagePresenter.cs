/*
 * Keeps the GPS power-saving switch on a settings page in step with the stored app setting. On
 * navigation the switch and its on/off subtitle are loaded from the setting and the scroll state
 * is restored. Toggling writes the setting, then reads it back to confirm the change. Orientation
 * changes are passed to the scrollable container, whose state is saved when leaving.
 */
namespace Drive.Presenters.Pages
{
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Drive.Pages.Interfaces;
    using Common.Assets.i18n;
    using FrameworkExtensions;
    using Services.Interfaces;
    using System.Windows;

    public class GPSPowerSavingPagePresenter : ApplicationPagePresenter
    {
        private IGPSPowerSavingPage powerSavingPage;
        private IAppSettingsService appSettings;
        
        public override void Setup(IPage page)
        {
            appSettings = ApplicationContext.Services.AppSettings;
            powerSavingPage = (IGPSPowerSavingPage)page;
            powerSavingPage.NavigatedTo += OnNavigatedTo;
            powerSavingPage.NavigatedFrom += OnNavigatedFrom;
            powerSavingPage.OrientationChanged += OnOrientationChanged;
            powerSavingPage.GPSPowerSavingItemClick += OnGPSPowerSavingItemClick;

        }

        private void OnGPSPowerSavingItemClick(object sender, RoutedEventArgs e)
        {
            // The sender is the switch that raised the click, and its IsChecked value is the new
            // state.
            var currentToggleSwitch = sender as Drive.Controls.Toolkit.ToggleSwitch;
            var gpsPowerSavingValue = currentToggleSwitch.IsChecked.Value;
            appSettings.GPSPowerSavingEnabled = gpsPowerSavingValue;

            // The setting is read back; if the stored value differs, the switch and subtitle are
            // reset from what was actually saved.
            var valueUpdated = (appSettings.GPSPowerSavingEnabled == gpsPowerSavingValue);
            if (valueUpdated)
            {
                UpdateSubtitle(gpsPowerSavingValue);
            }
            else
            {
                SetupInitialPageValues();
            }
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Page values are set before the scroll position is restored.
            SetupInitialPageValues();
            powerSavingPage.PageScrollableContainer.LoadStateFrom(powerSavingPage.PageState);
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            powerSavingPage.PageScrollableContainer.SaveStateTo(powerSavingPage.PageState);
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            powerSavingPage.PageScrollableContainer.Orientation = e.Orientation;
        }
        
        /// <summary>
        /// The switch and the subtitle both come from the stored setting, so they always agree.
        /// </summary>
        private void SetupInitialPageValues()
        {
            var gpsPowerSavingValue = appSettings.GPSPowerSavingEnabled;
            powerSavingPage.GPSPowerSavingItemValue = gpsPowerSavingValue;
            UpdateSubtitle(gpsPowerSavingValue);
        }

        private void UpdateSubtitle(bool locationOn)
        {
            powerSavingPage.GPSPowerSavingSwitchSubtitle = locationOn
                ? StringResources.wp7_drive_GPS_power_saving_on_subitem
                : StringResources.wp7_drive_GPS_power_saving_off_subitem;
        }
    }
}
