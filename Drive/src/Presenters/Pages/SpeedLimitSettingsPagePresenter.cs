/*
 * Binds the speed-limit warner settings page to the guidance settings service. On each arrival it
 * sets the slider ranges, units and titles for the current unit system. It then loads the stored
 * offsets and flags into the page while the slider handlers are detached. Slider moves are
 * converted from km/h or mph to meters per second and stored, and each toggle flips its stored
 * flag. After each write the value is read back, and if the service kept a different value the
 * page is reloaded from the service.
 */
using System.Windows;
using System.Windows.Navigation;

using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Presenters.Pages
{
    public class SpeedLimitSettingsPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Slider maxima in the display unit: 30 km/h for metric and 18 mph for imperial.
        /// </summary>
        private const double MAX_VALUE_IMPERIAL = 18.0;
        private const double MAX_VALUE_METRIC = 30.0;

        /// <summary>
        /// Display-unit speed used in both slider titles, formatted through the value format as 80
        /// or 50 followed by the localized unit.
        /// </summary>
        private const int BOUNDRY_UI_VALUE_IMPERIAL = 50;
        private const int BOUNDRY_UI_VALUE_METRIC = 80;
        /// <summary>
        /// 5/18 converts km/h to m/s, so 18 km/h gives 5 m/s. 0.44704 converts mph to m/s, so 10
        /// mph gives 4.4704 m/s.
        /// </summary>
        private const double KMPH_TO_MPS = 5.0/18.0;
        private const double MPH_TO_MPS = 0.44704;

        private ISpeedLimitSettingsPage speedLimitSettingsPage;
        private IAppSettingsService appSetting;
        private IGuidanceSettingsService guidanceSettings;

        public override void Setup(IPage page)
        {
            speedLimitSettingsPage = (ISpeedLimitSettingsPage)page;

            speedLimitSettingsPage.NavigatedTo += OnNavigatedTo;

            speedLimitSettingsPage.EnabledItemClick += OnEnabledItemClicked;
            speedLimitSettingsPage.AudioEnabledItemClick += OnAudioEnabledItemClicked;

            appSetting = ApplicationContext.Services.AppSettings;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
        }        

    #region Event Handlers

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            AdjustUIToAppSystemUnit();
            // The handlers are removed before RefreshValues, so setting the sliders from stored
            // values does not fire them and write those values back. Removing and then adding also
            // keeps exactly one subscription across repeated visits.
            speedLimitSettingsPage.LowSpeedSliderValueChange -= OnLowSpeedSliderValueChanged;
            speedLimitSettingsPage.HighSpeedSliderValueChange -= OnHighSpeedSliderValueChanged;
            RefreshValues();
            speedLimitSettingsPage.LowSpeedSliderValueChange += OnLowSpeedSliderValueChanged;
            speedLimitSettingsPage.HighSpeedSliderValueChange += OnHighSpeedSliderValueChanged;
        }

        private void OnHighSpeedSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetHighSpeed(e.NewValue);
        }

        private void OnLowSpeedSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetLowSpeed(e.NewValue);
        }

        private void OnAudioEnabledItemClicked(object sender, RoutedEventArgs e)
        {
            ToggleAudioEnabled();
        }

        private void OnEnabledItemClicked(object sender, RoutedEventArgs e)
        {
            ToggleSpeedWarnerEnabled();
        }

    #endregion

    #region Internal methods

        /// <summary>
        /// Adjust UI texts to the app's unit system (metric/imperial)
        /// </summary>
        private void AdjustUIToAppSystemUnit()
        {
            bool isMetric = appSetting.IsMetric;

            double maxValue = isMetric ? MAX_VALUE_METRIC : MAX_VALUE_IMPERIAL;

            speedLimitSettingsPage.LowSpeedMaximum = speedLimitSettingsPage.HighSpeedMaximum = maxValue;

            string valueFormat = "{0} " + (isMetric ? StringResources.wp7_drive_unit_kilometersperhour : StringResources.wp7_drive_unit_milesperhour);
            speedLimitSettingsPage.LowSpeedValueFormat = speedLimitSettingsPage.HighSpeedValueFormat = valueFormat;

            string boundryValue = string.Format(valueFormat, isMetric ? BOUNDRY_UI_VALUE_METRIC : BOUNDRY_UI_VALUE_IMPERIAL);
            speedLimitSettingsPage.LowSpeedTitle = string.Format(StringResources.wp7_drive_speed_limit_alert_under, boundryValue);
            speedLimitSettingsPage.HighSpeedTitle = string.Format(StringResources.wp7_drive_speed_limit_alert_above, boundryValue);
        }

        private void RefreshValues()
        {
            bool isMetric = appSetting.IsMetric;
            // Offsets are stored in meters per second. MeasureHelper turns them into a
            // display-unit string, which is then parsed back into the number the slider needs.
            string lowSpeedValueString = MeasureHelper.GetReadableSpeedMeasure(guidanceSettings.SpeedWarnerLowSpeedOffset, isMetric).Value;
            string highSpeedValueString = MeasureHelper.GetReadableSpeedMeasure(guidanceSettings.SpeedWarnerHighSpeedOffset, isMetric).Value;

            double lowOffset;
            // If the string can't be parsed, TryParse sets the offset to 0.
            double.TryParse(lowSpeedValueString, out lowOffset);

            double highOffset;
            double.TryParse(highSpeedValueString, out highOffset);

            bool isEnabled = guidanceSettings.SpeedWarnerEnabled;

            speedLimitSettingsPage.SpeedWarnerEnabled = isEnabled;
            speedLimitSettingsPage.AudioEnabled = guidanceSettings.SpeedWarnerAudioEnabled;
            speedLimitSettingsPage.LowSpeed = lowOffset;
            speedLimitSettingsPage.HighSpeed = highOffset;
        }

        private void SetHighSpeed(double highSpeed)
        {
            double metersPerSecond = ConvertSliderValueToMetersPerSecond(highSpeed);
            guidanceSettings.SpeedWarnerHighSpeedOffset = metersPerSecond;

            // Exact comparison with the value just written. If the service stored something else,
            // RefreshValues puts the stored value back on both sliders.
            bool isSetHighSpeed = guidanceSettings.SpeedWarnerHighSpeedOffset == metersPerSecond;
            if (!isSetHighSpeed)
            {
                RefreshValues();
            }
        }

        private void SetLowSpeed(double lowSpeed)
        {
            double metersPerSecond = ConvertSliderValueToMetersPerSecond(lowSpeed);
            guidanceSettings.SpeedWarnerLowSpeedOffset = metersPerSecond;

            bool isSetLowSpeed = guidanceSettings.SpeedWarnerLowSpeedOffset == metersPerSecond;
            if (!isSetLowSpeed)
            {
                RefreshValues();
            }
        }

        private void ToggleAudioEnabled()
        {
            bool isEnabled = !guidanceSettings.SpeedWarnerAudioEnabled;
            guidanceSettings.SpeedWarnerAudioEnabled = isEnabled;

            // Same read-back check as the speed setters, so if the toggle was not accepted the
            // page is reloaded from the service.
            bool isSetTo = guidanceSettings.SpeedWarnerAudioEnabled == isEnabled;
            if (!isSetTo)
            {
                RefreshValues();
            }
        }

        private void ToggleSpeedWarnerEnabled()
        {
            bool isEnabled = !guidanceSettings.SpeedWarnerEnabled;
            guidanceSettings.SpeedWarnerEnabled = isEnabled;

            bool isSetTo = guidanceSettings.SpeedWarnerEnabled == isEnabled;
            if (!isSetTo)
            {
                RefreshValues();
            }
        }

        private double ConvertSliderValueToMetersPerSecond(double value)
        {
            // Slider values are in km/h or mph depending on the unit setting, which is read at
            // conversion time. A slider at its metric maximum of 30 gives 30 × 5/18 ≈ 8.33 m/s.
            return value * (appSetting.IsMetric ? KMPH_TO_MPS : MPH_TO_MPS);
        }

    #endregion
    }
}
