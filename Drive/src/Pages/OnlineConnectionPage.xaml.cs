using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls;
using Drive.Controls.Toolkit;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    /// <summary>
    /// A page that allows the user to control whether or not the application should
    /// be working in online mode, i.e. if the application is allowed to use the network.
    /// also set the values of the controls in the UI
    /// </summary>
    public partial class OnlineConnectionPage : ApplicationPage, IOnlineConnectionPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OnlineConnectionPage()
        {
            InitializeComponent();
        }

        #region IOnlineConnectionPage Members

        /// <summary>
        /// Event raised when the online connection has been changed by the user.
        /// </summary>
        public event EventHandler<RoutedEventArgs> OnlineConnectionItemClick
        {
            // Subscriptions go straight to the toggle's Click, so handlers receive the toggle as
            // sender, not the page.
            add { OnlineConnectionItem.Click += value; }
            remove { OnlineConnectionItem.Click -= value; }
        }

        #endregion

        #region IPage Members
        /// <summary>
        /// Property to return the scrollable container associated with the page
        /// </summary>
        public ScrollableContainer PageScrollableContainer
        {
            // Returns the container named in the XAML.
            get { return ScrollableContainer; }
        }

        #endregion

        /// <summary>
        /// Write-only: the text is shown as given and cannot be read back through the page.
        /// </summary>
        public string OnlineConnectionSwitchSubtitle
        {
            set
            {
                SwitchSubtitle.Text = value;
            }
        }

        public string PageExplanationText
        {
            set
            {
                ExplanationText.Text = value;
            }
        }

        /// <summary>
        /// Nullable because it mirrors the toggle's IsChecked, so a reader must treat null as
        /// neither on nor off.
        /// </summary>
        public bool? OnlineConnectionItemValue
        {
            get
            {
                return OnlineConnectionItem.IsChecked;
            }
            set
            {
                OnlineConnectionItem.IsChecked = value;
            }
        }
    }
}
