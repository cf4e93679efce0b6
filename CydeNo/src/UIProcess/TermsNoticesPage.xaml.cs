using System.Windows.Input;
using HERE.Account.Phone;
using Microsoft.Phone.Controls;
using CydeNo.UIProcess.ViewModels;
using CydeNo.OneWorld;
using CydeNo.UIProcess.Commands;
using CydeNo.i18n;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VisualStateManager = System.Windows.VisualStateManager;

namespace CydeNo.UIProcess
{
    public partial class TermsNoticesPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/TermsNoticesPage.xaml";

        /// <summary>
        ///     Initializes a new instance of the <see cref="TermsNoticesPage" /> class.
        /// </summary>
        public TermsNoticesPage()
        {
            this.InitializeComponent();
            // The page itself is the binding source for the link addresses and the website
            // command.
            DataContext = this;
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }
        
        /// <summary>
        /// Gets the resource for "Supplier Notices" link.
        /// </summary>
        public string SupplierUrlString
        {
            get 
            {
                // Link addresses come from application resources; a missing key throws when the
                // binding reads the property.
                return Application.Current.Resources["AboutURL_NokiaSupplierNotices"].ToString();
            }
        }

        /// <summary>
        /// Gets the resource for "Open Source Notices" link.
        /// </summary>
        public string OSSUrlString
        {
            get 
            {
                return Application.Current.Resources["AboutURL_NokiaOSSNotices"].ToString();
            }
        }

        /// <summary>
        /// Gets the command of navigating to a website.
        /// </summary>
        public ICommand WebsiteCommand
        {
            get
            {
                // Each read creates a new command instance; the command is built with a null
                // argument.
                return new NavigateWebsiteCommand(null);
            }
        }
    }
}
