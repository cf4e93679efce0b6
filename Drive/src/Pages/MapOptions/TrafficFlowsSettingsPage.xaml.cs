/*
 * Lets the user turn traffic on or off and pick a polling interval, reading both from the shared
 * traffic settings service and writing back on user changes. The constructor takes the service
 * before building the controls, since each Init step reads from it. The switch also asks the
 * scrollable container to refresh its scroll buttons, and orientation changes are passed on to
 * that container.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Drive.Pages.MapOptions
{
    using Drive.Controls;
    using Drive.FrameworkExtensions;
    using Drive.Pages.MapOptions.Interfaces;
    using Drive.Services.Interfaces;

    public partial class TrafficFlowsSettingsPage : ApplicationPage, ITrafficFlowsSettingsPage
    {
        private readonly ITrafficSettingsService trafficSettings;

        public TrafficFlowsSettingsPage()
        {
            this.trafficSettings = ApplicationContext.Services.TrafficSettings;
            
            this.InitializeComponent();
            this.InitTrafficSwitch();
            this.InitUpdateIntervalPicker();
            this.InitScrollableContainer();
        }

        private void InitTrafficSwitch()
        {
            // The switch shows the stored setting; only the user's toggles write it back.
            Switch.IsChecked = this.trafficSettings.TrafficEnabled;
            Switch.Checked += (s, e) => this.trafficSettings.TrafficEnabled = true;
            Switch.Unchecked += (s, e) => this.trafficSettings.TrafficEnabled = false;
        }

        private void InitUpdateIntervalPicker()
        {
            UpdateIntervalPicker.SetValue(Controls.Toolkit.ListPicker.ItemCountThresholdProperty, 20);
            UpdateIntervalPicker.ItemsSource = new[] { 5, 10, 15, 20, 25, 30 };

            // The interval is stored in ticks: 15 minutes is 9,000,000,000 ticks, giving 15. A
            // stored value not in the list falls back to 5, and so does one with a fraction, such
            // as 12.5 minutes truncated to 12.
            TimeSpan currentInterval = TimeSpan.FromTicks(this.trafficSettings.PollingInterval);
            int currentValue = (int)currentInterval.TotalMinutes;
            UpdateIntervalPicker.SelectedItem = (new[] { 5, 10, 15, 20, 25, 30 }).Contains(currentValue) ? currentValue : 5;
        }

        private void OnUpdateIntervalChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that adds or removes nothing, such as a first selection with no previous
            // item, is ignored, so only a swap from one interval to another is saved.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0)
            {
                return;
            }

            int value = (int)e.AddedItems[0];
            TimeSpan newInterval = TimeSpan.FromMinutes(value);
            this.trafficSettings.PollingInterval = newInterval.Ticks;
        }

        private void InitScrollableContainer()
        {
            this.OrientationChanged += (s, e) => this.ScrollableContainer.Orientation = e.Orientation;
            this.Switch.Checked += (s, e) => this.ScrollableContainer.UpdateScrollButtons();
            this.Switch.Unchecked += (s, e) => this.ScrollableContainer.UpdateScrollButtons();
        }
    }
}
