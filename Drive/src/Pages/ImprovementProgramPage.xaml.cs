/*
 * Shows the improvement program page, exposing an analytics toggle as a bool property plus events
 * for its click and for the more-info link tap. Reading the property reflects the switch state,
 * while setting it also updates the switch's On/Off label.
 */
using System;
using Drive.Common.Assets.i18n;
using Drive.Pages.Interfaces;
using Drive.Utils;
using System.Windows;
using System.Windows.Input;
using Drive.Controls;
using Drive.Controls.Toolkit;

namespace Drive.Pages
{
    public partial class ImprovementProgramPage : IImprovementProgramPage
    {
        public ScrollableContainer PageScrollableContainer
        {
            get
            {
                return ScrollableContainer;
            }
        }

        public bool AnalyticsEnabled
        {
            get
            {
                // IsChecked is nullable and is read with .Value, so this expects the switch to
                // hold true or false.
                return AnalyticsToggleSwitch.IsChecked.Value;
            }
            set
            {
                AnalyticsToggleSwitch.IsChecked = value;
                // The label is changed only here, so assigning the property keeps the text in step
                // with the new state.
                AnalyticsToggleSwitch.Content = value ? StringResources.wp7_drive_On : StringResources.wp7_drive_Off;
            }
        }

        public ImprovementProgramPage()
        {
            this.InitializeComponent();
        }
        public void ShowGoOnlineDialog(Action action)
        {
            CommonDialogHelper.ShowGoOnlineDialog (StringResources.wp7_drive_go_online_to_open_internet_dlg, action, this);
        }
        public event EventHandler<GestureEventArgs> MoreInfoLinkTap
        {
            add { this.MoreInfoLink.Tap += value; }
            remove { this.MoreInfoLink.Tap -= value; }
        }
        public event EventHandler<RoutedEventArgs> AnalyticsToggleSwitchClick
        {
            add { this.AnalyticsToggleSwitch.Click += value; }
            remove { this.AnalyticsToggleSwitch.Click -= value; }
        }
    }
}
