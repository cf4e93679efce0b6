/*
 * Shows the auto, day and night map color choices. Each item's Click is exposed as an event, and
 * callers mark the active mode with SetCurrentValue. Orientation changes are passed to the scroll
 * container.
 */
using System.Windows;
using Drive.ClientComponents.Controls;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Framework;
using Drive.Pages.MapOptions.Component;
using Drive.Pages.MapOptions.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Pages.MapOptions
{
    public partial class MapColorsSettingsPage : IMapColorsSettingsPage
    {
        public event RoutedEventHandler AutoModeClicked
        {
            add { this.AutoModeItem.Click += value; }
            remove{this.AutoModeItem.Click -= value;}
        }

        public event RoutedEventHandler DayModeClicked
        {
            add { this.DayModeItem.Click += value; }
            remove { this.DayModeItem.Click -= value; }
        }

        public event RoutedEventHandler NightModeClicked
        {
            add { this.NightModeItem.Click += value; }
            remove { this.NightModeItem.Click -= value; }
        }

        public MapColorsSettingsPage()
        {
            this.InitializeComponent();
        }

        protected override void OnOrientationChanged(Microsoft.Phone.Controls.OrientationChangedEventArgs e)
        {
            // The base handler runs first, then the new orientation is handed to the scroll
            // container so its layout follows the page.
            base.OnOrientationChanged(e);

            ScrollableContainer.Orientation = e.Orientation;
        }

        /// <summary>
        /// Each item's check state is set from its own comparison, so exactly one item is checked
        /// for Auto, Day or Night. For example, Night leaves only NightModeItem checked. Any other
        /// value unchecks all three.
        /// </summary>
        public void SetCurrentValue(DayNightModes dayNightModes)
        {
            this.AutoModeItem.IsChecked = (dayNightModes == DayNightModes.Auto);
            this.DayModeItem.IsChecked = (dayNightModes == DayNightModes.Day);
            this.NightModeItem.IsChecked = (dayNightModes == DayNightModes.Night);
        }

    }
}
