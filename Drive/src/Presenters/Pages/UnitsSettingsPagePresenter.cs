/*
 * Lets the user choose metric, UK imperial or US imperial units. On each arrival it marks the
 * stored unit and updates the US imperial item according to whether the current navigation voice
 * supports it. Choosing a unit stores it, and if the setting reads back as the chosen unit the app
 * pops back to the first page. Otherwise the page selection is reset to the unit that was stored.
 */
using System.Windows;
using System.Windows.Navigation;

using Drive.Common.Assets.i18n;
using Drive.Entities;
using Drive.Framework;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Presenters.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;

using Nokia.CALTATO;
using UnitSystem = Drive.Entities.UnitSystem;

namespace Drive.Presenters.Pages
{
    public class UnitsSettingsPagePresenter : ApplicationPagePresenter, IUnitsSettingsPagePresenter
    {
        private IUnitsSettingsPage unitsSettingsPage;
        private IAppSettingsService appSettings;
        
        public override void Setup(IPage page)
        {
            // The cast comes first, so a page that isn't IUnitsSettingsPage fails here with
            // InvalidCastException before any handler is wired.
            unitsSettingsPage = (IUnitsSettingsPage)page;
            appSettings = ApplicationContext.Services.AppSettings;
            
            unitsSettingsPage.NavigatedTo += OnNavigatedTo;
            unitsSettingsPage.MetricClicked += OnMetricClicked;
            unitsSettingsPage.ImpUkClicked += OnImpUkClicked;
            unitsSettingsPage.ImpUsClicked += OnImpUsClicked;
        }

        /// <summary>
        /// Returns whether current voice and unit system - imperial us are compatible, that is if voice can support
        /// imperial us unit system.
        /// </summary>
        /// <returns>True if current voice and unit system are compatible, false otherwise.</returns>
        private bool IsImpUsSupportedForCurrentVoice()
        {
            IGuidanceSettingsService guidanceSettingsService = ApplicationContext.Services.GuidanceSettings;
            IVoiceService voiceService = ApplicationContext.Services.Voice;

            // The voice is looked up again from the stored voice id on each call, so a voice
            // change made elsewhere is picked up on the next arrival.
            int currentVoiceId = guidanceSettingsService.NavigationVoice;
            IVoice currentVoice = voiceService.GetVoiceById(currentVoiceId);
            return VoiceHelper.SupportsImpUS(currentVoice);
        }

        private void UpdateImpUsItem()
        {
            bool isImpUsSupported = IsImpUsSupportedForCurrentVoice();

            string subItem = isImpUsSupported ?
                StringResources.wp7_drive_units_imperial_us_subitem :
                StringResources.wp7_drive_mycommute_settings_wrongsim_item;

            // The page receives both the support flag and the chosen text.
            unitsSettingsPage.UpdateImpUsItem(isImpUsSupported, subItem);
        }

        private void SetUnitSystemAndGoToMap(Entities.UnitSystem unit)
        {
            appSettings.Unit = unit;

            // Reads back the stored unit. Only when it equals the requested unit does the app
            // leave for the first page; a refused change keeps the user here with the selection
            // reset.
            bool isSetTo = appSettings.Unit == unit;
            if (isSetTo)
            {
                NavigationHelper.PopToFirstPage();
                return;
            }

            unitsSettingsPage.SetCurrentValue(appSettings.Unit);
        }

        #region Event Handlers

        private void OnMetricClicked(object sender, RoutedEventArgs e)
        {
            SetUnitSystemAndGoToMap(UnitSystem.Metric);
        }

        private void OnImpUkClicked(object sender, RoutedEventArgs e)
        {
            SetUnitSystemAndGoToMap(UnitSystem.ImperialUK);
        }

        private void OnImpUsClicked(object sender, RoutedEventArgs e)
        {
            SetUnitSystemAndGoToMap(UnitSystem.ImperialUS);
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            unitsSettingsPage.SetCurrentValue(appSettings.Unit);
            UpdateImpUsItem();
        }

        #endregion
    }
}
