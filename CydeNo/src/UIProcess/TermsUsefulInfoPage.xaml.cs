using System.Windows.Controls;
using System.Windows.Interop;
using HERE.Account.Phone;
using Microsoft.Phone.Controls;
using CydeNo.UIProcess.ViewModels;
using CydeNo.OneWorld;
using CydeNo.i18n;

namespace CydeNo.UIProcess
{
    public partial class TermsUsefulInfoPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/TermsUsefulInfoPage.xaml";

        /// <summary>
        ///     Initializes a new instance of the <see cref="TermsUsefulInfoPage" /> class.
        /// </summary>
        public TermsUsefulInfoPage()
        {
            this.InitializeComponent();
            // The page is its own binding source for the legal notice text.
            DataContext = this;
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }

        
        /// <summary>
        /// Gets a string for legal notices info.
        /// </summary>
        public string LegalNotice
        {
            get 
            {
                // Joins the general notice and the safety notice with one space between them.
                return AppResources.wplegal_notice_text + ' ' + AppResources.wplegal_notice_text_safety;
            }
        }
    }
}
