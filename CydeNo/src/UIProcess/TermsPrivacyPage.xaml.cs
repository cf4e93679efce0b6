using System.Windows.Controls;
using System.Windows.Input;
using HERE.Account.Phone;
using Microsoft.Phone.Controls;
using CydeNo.Services.Analytics;
using CydeNo.UIProcess.ViewModels;
using CydeNo.OneWorld;
using CydeNo.UIProcess.Commands;
using CydeNo.i18n;
using System;
using System.Windows;
using VisualStateManager = System.Windows.VisualStateManager;

namespace CydeNo.UIProcess
{
    public partial class TermsPrivacyPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/TermsPrivacyPage.xaml";

        /// <summary>
        ///     Initializes a new instance of the <see cref="TermsPrivacyPage" /> class.
        /// </summary>
        public TermsPrivacyPage()
        {
            this.InitializeComponent();
            // Binding source for the privacy link addresses and texts is the page itself.
            DataContext = this;
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }

        /// <summary>
        /// Gets the command of navigating to laucnh website.
        /// </summary>
        public ICommand WebsiteCommand
        {
            get
            {
                // A new command is returned on every read, built with a null argument.
                return new NavigateWebsiteCommand(null);
            }
        }

        /// <summary>
        /// Gets the string of the URL that points to the privacy and 
        /// legal notices.
        /// </summary>
        public string PrivacyPolicyUrlString
        {
            get
            {
                // Read from application resources on each access; a missing key throws.
                return Application.Current.Resources["FTUURL_NokiaPrivacyPolicy"].ToString();
            }
        }

        /// <summary>
        /// Gets the string of the URL that points to medata privacy and 
        /// legal notices.
        /// "Visit your {0} account to manage your personal information".
        /// </summary>
        public string MorePrivacyPolicyUrlString
        {
            get
            {
                return Application.Current.Resources["FTUURL_NokiaMorePrivacyPolicy"].ToString();
            }
        }

        /// <summary>
        /// Gets a string for the text of the link to medata privacy and 
        /// legal notices.
        /// "Visit your {0} account to manage your personal information".
        /// </summary>
        public string MorePrivacyPolicyTextString
        {
            get 
            {
                // Inserts the application name into the localized text's {0} placeholder; plain
                // Replace is used, so any other placeholders are left as they are.
                return AppResources.wplegal_about_privacy_supplement.Replace("{0}", AppResources.APP_NAME);
            }
        }
        
    }
}
