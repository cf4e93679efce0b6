/*
 * Implements the route settings page interface by mapping its members onto XAML controls. Setters
 * pick localized strings for the link, toggle and description text. Click events are forwarded
 * straight to the controls. The pin link's tap is the one event the page raises itself, relayed
 * from a XAML handler. Most properties are write-only, and apart from the pin-tap subscribers the
 * page keeps no values outside its controls.
 */
using System;
using System.Windows;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Pages.Interfaces;

namespace Drive.Pages
{
    public partial class MyRouteSettingsPage : IMyRouteSettingsPage
    {
        public MyRouteSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the unpin label when already pinned and the pin label otherwise; nothing here
        /// tracks pin state, so callers must call again after it changes.
        /// </summary>
        public void SetupPinToStartLink(bool isPinnedToStart)
        {
            this.PinToStartLink.Content = isPinnedToStart
                                          ? StringResources.WP_Drive_MyCommute_Unpin
                                          : StringResources.WP_Drive_MyCommute_PinToStart;
        }

        public event EventHandler PinToStartLinkTap;

        /// <summary>
        /// Wired from XAML; the null check skips raising when nobody has subscribed, and the link's
        /// sender and args are passed on unchanged.
        /// </summary>
        private void OnPinToStartLinkTapped(object sender, RoutedEventArgs e)
        {
            if (this.PinToStartLinkTap != null) this.PinToStartLinkTap(sender, e);
        }

        #region IMyRouteSettingsPage Members

        public string UserEnabledStateText
        {
            set { this.UserEnabledItem.Content = value; }
        }

        public string UserUserEnabledExplanationText
        {
            set { this.UserEnabledExplanationText.Text = value; }
        }

        /// <summary>
        /// Nullable because the toggle's IsChecked can be indeterminate; the getter reads the live
        /// control, so it reflects the user's clicks.
        /// </summary>
        public bool? UserEnabledItemValue
        {
            get { return this.UserEnabledItem.IsChecked; }
            set { this.UserEnabledItem.IsChecked = value; }
        }

        /// <summary>
        /// Handlers attach directly to the toggle's Click; the page adds no logic, so handlers read
        /// the new state through UserEnabledItemValue.
        /// </summary>
        public event EventHandler<RoutedEventArgs> UserEnabledItemClick
        {
            add { this.UserEnabledItem.Click += value; }
            remove { this.UserEnabledItem.Click -= value; }
        }

        public event EventHandler<RoutedEventArgs> AutoSyncItemClick
        {
            add { this.AutoSyncEnabledItem.Click += value; }
            remove { this.AutoSyncEnabledItem.Click -= value; }
        }

        /// <summary>
        /// Sets the check state and the on/off label together so they cannot disagree; for example,
        /// false unchecks the item and shows the off string.
        /// </summary>
        public bool IsAutoSyncEnabled
        {
            set
            {
                this.AutoSyncEnabledItem.IsChecked = value;
                this.AutoSyncEnabledItem.Content = value
                                                   ? StringResources.WP_Drive_MyCommute_Settings_Store_On
                                                   : StringResources.WP_Drive_MyCommute_Settings_Store_Off;
            }
        }

        /// <summary>
        /// Only picks between two description texts; whether the description is shown at all is set
        /// separately by IsSignInPossible.
        /// </summary>
        public bool IsSignedIn
        {
            set
            {
                this.AutoSyncDescription.Text = value
                                                ? StringResources.WP_Drive_MyCommute_Settings_Descr_1
                                                : StringResources.WP_Drive_MyCommute_Settings_Descr_2;
            }
        }

        public bool IsSignInPossible
        {
            // Collapsed rather than hidden, so the description takes no layout space when sign-in
            // is not possible.
            set { this.AutoSyncDescription.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        #endregion

        /// <summary>
        /// Exposes the named scroll container so code outside the page can work with its scrolling.
        /// </summary>
        public ScrollableContainer PageScrollableContainer
        {
            get { return this.ScrollableContainer; }
        }
    }
}
