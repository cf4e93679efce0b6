/*
 * Route settings view contract that hands out its controls rather than values: one optimization
 * list item, six check-box items for road and ferry types, and a save-as-defaults check box.
 */
using System.Windows.Controls;
using Drive.Controls;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface IRouteSettingsPage : IPage
    {
        /// <summary>
        /// Callers read and change state on these controls directly, because the contract has no
        /// value properties.
        /// </summary>
        ListItem OptimizationControl { get; }
        CheckBoxListItem FerriesControl { get; }
        CheckBoxListItem MotorwaysControl { get; }
        CheckBoxListItem RailFerriesControl { get; }
        CheckBoxListItem TollRoadsControl { get; }
        CheckBoxListItem TunnelsControl { get; }
        CheckBoxListItem UnpavedRoadsControl { get; }
        CheckBox SaveAsDefaultsControl { get; }
    }
}
