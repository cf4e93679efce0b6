/*
 * Code-behind for a page whose state is set entirely by an outside caller through the page's
 * interface. The caller sets the message text, shows or hides the upgrade button, and subscribes
 * to that button's clicks.
 */
using System.Windows;
using System.Windows.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    public partial class DeviceAccessDeniedPage : ApplicationPage, IDeviceAccessDeniedPage
    {
        /// <summary>
        /// Handlers are attached straight to the button's Click event, so the page never raises
        /// this event itself.
        /// </summary>
        public event RoutedEventHandler UpgradeButtonClick
        {
            add { UpgradeButton.Click += value; }
            remove { UpgradeButton.Click -= value; }
        }

        public DeviceAccessDeniedPage()
        {
            this.InitializeComponent();
        }

        public void SetMessageText(string message)
        {
            MessageText.Text = message;
        }

        public void SetUpgradeButtonVisibility(bool isVisible)
        {
            // Collapsed takes the button out of layout, so it does not leave an empty gap.
            this.UpgradeButton.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
