/*
 * Binds a location on/off switch and a privacy-policy link to a settings page. Their click and tap
 * are exposed as page events so an outside controller can react, and the controller pushes the
 * current state back through IsLocationOn. Turning the switch on or off rewrites the subtitle and
 * explanation text, then refreshes the scrollable container's buttons. Scroll position is saved
 * into page State when leaving and restored on arrival, and the container follows device
 * orientation.
 */
namespace Drive.Pages
{
    using System;
    using System.Windows;
    using Controls;
    using Controls.Toolkit;
    using Drive.FrameworkExtensions;
    using Drive.Pages.Interfaces;
    using Microsoft.Phone.Controls;
    using Utils;
    
    public partial class LocationSettingsPage : ApplicationPage, ILocationSettingsPage
    {
        /// <summary>
        /// Subscribers attach straight to the switch's Click, so handlers receive the switch itself
        /// as sender.
        /// </summary>
        public event EventHandler<RoutedEventArgs> LocationItemClick
        {
            add { this.LocationItem.Click += value; }
            remove { this.LocationItem.Click -= value; }
        }

        public event EventHandler<System.Windows.Input.GestureEventArgs> PrivacyPolicyTap
        {
            add { this.PrivacyPolicy.Tap += value; }
            remove { this.PrivacyPolicy.Tap -= value; }
        }

        /// <summary>
        /// Write-only. The constructor leaves the switch at null, so the null branch runs only on
        /// the first assignment and fills the texts by calling the handlers directly. Later writes
        /// rely on the Checked and Unchecked subscriptions.
        /// </summary>
        public bool IsLocationOn
        {
            set
            {
                // Problem: have to force these since the state change event doesn't fire until after Unchecked is called
                if (this.LocationItem.IsChecked == null)
                {
                    if (value)
                    {
                        this.OnChecked(null, null);
                    }
                    else
                    {
                        this.OnUnchecked(null, null);
                    }
                }

                this.LocationItem.IsChecked = value;
            }
        }

        public LocationSettingsPage()
        {
            this.InitializeComponent();

            // Null marks the switch as not yet set through IsLocationOn, which is what the
            // setter's null test looks for.
            this.LocationItem.IsChecked = null;
            this.LocationItem.Checked += this.OnChecked;
            this.LocationItem.Unchecked += this.OnUnchecked;
            this.OrientationChanged += this.OnOrientationChanged;
            this.NavigatedFrom += this.OnNavigatedFrom;
            this.NavigatedTo += this.OnNavigatedTo;
            // Copies the current orientation once, since OnOrientationChanged only covers later
            // changes.
            this.ScrollableContainer.Orientation = this.Orientation;
        }

        public void ShowGoOnlineDialog(Action action)
        {
            CommonDialogHelper.ShowGoOnlineDialog(Drive.Common.Assets.i18n.StringResources.wp7_drive_go_online_to_open_internet_dlg,
                                                  action, this);
        }

        /// <summary>
        /// Restores the scroll state that OnNavigatedFrom stored in page State.
        /// </summary>
        private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ScrollableContainer.LoadStateFrom(this.State);
        }

        private void OnNavigatedFrom(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ScrollableContainer.SaveStateTo(this.State);
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            this.ScrollableContainer.Orientation = e.Orientation;
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            this.SwitchSubtitle.Text = Drive.Common.Assets.i18n.StringResources.wp7_drive_location_on_subitem;
            this.ExplanationText.Text = Drive.Common.Assets.i18n.StringResources.wp_drive_settins_location_descripton1;

            // The new explanation text can change content height, so the scroll-button refresh is
            // handed to Deferred.Execute rather than called inline.
            Deferred.Execute(this.ScrollableContainer.UpdateScrollButtons);
        }

        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            this.SwitchSubtitle.Text = Drive.Common.Assets.i18n.StringResources.wp7_drive_location_off_subitem;
            this.ExplanationText.Text = Drive.Common.Assets.i18n.StringResources.wp_drive_settins_location_descripton2;

            Deferred.Execute(this.ScrollableContainer.UpdateScrollButtons);
        }
    }
}
