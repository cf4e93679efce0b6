using System.Windows;
using System.Windows.Navigation;
using Drive.FrameworkExtensions;
using Drive.Pages.MapOptions.Interfaces;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Pages.MapOptions
{
    /// <summary>
    /// Presenter for Map Colors Settings page
    /// </summary>
    public class MapColorsSettingsPagePresenter : ApplicationPagePresenter
    {
        #region Private Fields

        /// <summary>
        /// Interface instance of Map Colors Settings Page
        /// </summary>
        private IMapColorsSettingsPage mapColorsSettingsPage;

        /// <summary>
        /// Interface instance of Settings Service.
        /// </summary>
        private IMapSettingsService mapSettings;
        #endregion Private Fields

        #region ApplicationPagePresenter

        /// <summary>
        /// Setups the specified page.
        /// </summary>
        /// <param name="page">The page.</param>
        public override void Setup(IPage page)
        {
            // The cast throws if the page does not implement IMapColorsSettingsPage.
            mapColorsSettingsPage = (IMapColorsSettingsPage)page;
            mapSettings = ApplicationContext.Services.MapSettings;
            mapColorsSettingsPage.NavigatedTo += OnNavigatedTo;
            mapColorsSettingsPage.AutoModeClicked += OnAutoModeClicked;
            mapColorsSettingsPage.DayModeClicked += OnDayModeClicked;
            mapColorsSettingsPage.NightModeClicked += OnNightModeClicked;
        }

        #endregion ApplicationPagePresenter

        #region Private Methods

        /// <summary>
        /// Set the day/night mode
        /// </summary>
        /// <param name="mode">The day/light/auto mode</param>
        private void SetDayNightMode(DayNightModes mode)
        {
            // The setting is read back after the write; if the service refuses or changes the
            // value, the page stays open and shows the value actually stored.
            mapSettings.DayNightMode = mode;
            var isNavigated = mapSettings.DayNightMode == mode;
            if (isNavigated)
            {
                // Only a mode that was saved closes the settings pages, returning to the first
                // page.
                NavigationHelper.PopToFirstPage();
            }
            else
            {
                LoadCurrentValue();
            }
        }

        /// <summary>
        /// Handles  Clicked event of the Auto control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAutoModeClicked(object sender, RoutedEventArgs e)
        {
            SetDayNightMode(DayNightModes.Auto);
        }

        /// <summary>
        /// Handles Clicked event of the Day control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnDayModeClicked(object sender, RoutedEventArgs e)
        {
            SetDayNightMode(DayNightModes.Day);
        }

        /// <summary>
        /// Handles Clicked event of the Night control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnNightModeClicked(object sender, RoutedEventArgs e)
        {
            SetDayNightMode(DayNightModes.Night);
        }

        /// <summary>
        /// Handles NavigatedTo event of the MapColorsSettingsPage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NavigationEventArgs"/> instance containing the event data.</param>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Reloaded on each visit so the page shows the stored mode, even if it changed
            // elsewhere.
            LoadCurrentValue();
        }

        /// <summary>
        /// Loads display mode
        /// </summary>
        private void LoadCurrentValue()
        {
            mapColorsSettingsPage.SetCurrentValue(mapSettings.DayNightMode);
        }      
        #endregion Private Methods
    }
}
