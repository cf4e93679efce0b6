/*
 * Units view contract with one click event per unit system and setters that mark the current
 * UnitSystem and enable or caption the ImpUs item.
 */
using System.Windows;
using Drive.Entities;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface IUnitsSettingsPage : IPage
    {
        event RoutedEventHandler ImpUkClicked;
        event RoutedEventHandler ImpUsClicked;
        event RoutedEventHandler MetricClicked;

        void UpdateImpUsItem(bool isEnabled, string subtitle);
        void SetCurrentValue(UnitSystem unit);
    }
}
