/*
 * Shows the terms page: the XAML binds to the page's own properties for the terms-of-service link
 * and a website command, and each of three buttons pushes the useful-info, privacy or notices
 * page.
 */
namespace CydeNo.UIProcess
{
    using System;
    using System.Windows;
    using Microsoft.Phone.Controls;
    using CydeNo.OneWorld;
    using CydeNo.UIProcess.Commands;

    public partial class TermsPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/TermsPage.xaml";

        /// <summary>
        ///     Initializes a new instance of the <see cref="TermsPage" /> class.
        /// </summary>
        public TermsPage()
        {
            this.InitializeComponent();
            // The page is its own binding source, so the XAML reads TermsAndConditionsUrl and
            // WebsiteCommand directly.
            DataContext = this;
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }

        /// <summary>
        /// Gets the resource for "Terms of Service" link.
        /// </summary>
        public string TermsAndConditionsUrl
        {
            get
            {
                // Read from application resources on each get, so the link follows whatever value
                // that resource key holds when the binding evaluates.
                return Application.Current.Resources["AboutURL_NokiaTermsAndCondotions"].ToString();
            }
        }

        /// <summary>
        /// Gets the command of navigating to a website.
        /// </summary>
        public System.Windows.Input.ICommand WebsiteCommand
        {
            get
            {
                // A new command instance is returned on every read, so no command state carries
                // over between bindings.
                return new NavigateWebsiteCommand(null);
            }
        }

        private void OnUsefulInfoButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each button handler navigates to a fixed relative page URI through the Extensions
            // helper; no data is passed to the target page.
            Extensions.Navigate(Application.Current, new Uri("/CydeNo;component/UIProcess/TermsUsefulInfoPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void OnPrivacyButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Extensions.Navigate(Application.Current, new Uri("/CydeNo;component/UIProcess/TermsPrivacyPage.xaml", UriKind.RelativeOrAbsolute));            
        }

        private void OnNoticesButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Extensions.Navigate(Application.Current, new Uri("/CydeNo;component/UIProcess/TermsNoticesPage.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
