using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using System.Windows;

namespace Drive.Pages
{
    /// <summary>
    /// The unit system of distances and speeds: metric, imperial UK or imperial US.
    /// </summary>
    public partial class UnitsSettingsPage : ApplicationPage, IUnitsSettingsPage
    {
        public event RoutedEventHandler ImpUkClicked
        {
            add { ImpUkItem.Click += value; }
            remove { ImpUkItem.Click -= value; }
        }

        public event RoutedEventHandler ImpUsClicked
        {
            add { ImpUsItem.Click += value; }
            remove { ImpUsItem.Click -= value; }
        }

        public event RoutedEventHandler MetricClicked
        {
            add { MetricItem.Click += value; }
            remove { MetricItem.Click -= value; }
        }

        public UnitsSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Imperial US can be chosen only when the navigation voice supports it; the subtitle says why not.
        /// </summary>
        public void UpdateImpUsItem(bool isEnabled, string subtitle)
        {
            ImpUsItem.IsEnabled = isEnabled;
            ImpUsItem.SubTitle = subtitle;
        }

        public void SetCurrentValue(UnitSystem unit)
        {
            MetricItem.IsChecked = unit == UnitSystem.Metric;
            ImpUkItem.IsChecked = unit == UnitSystem.ImperialUK;
            ImpUsItem.IsChecked = unit == UnitSystem.ImperialUS;
        }
    }
}
