/*
 * Map colours view contract: auto, day and night click events, and SetCurrentValue to mark the
 * active DayNightModes value.
 */
using System.Windows;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;

namespace Drive.Pages.MapOptions.Interfaces
{
    public interface IMapColorsSettingsPage : IPage
    {
        event RoutedEventHandler AutoModeClicked;
        event RoutedEventHandler DayModeClicked;
        event RoutedEventHandler NightModeClicked;

        void SetCurrentValue(DayNightModes dayNightModes);
    }
}
