using Microsoft.Phone.Controls;
using CydeNo.OneWorld;
using CydeNo.UIProcess.ViewModels;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// Versions, the support link and the ways on to report a place, the improvement programme
    /// and the legal texts; all of it comes from the AboutViewModel.
    /// </summary>
    public partial class AboutPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/AboutPage.xaml";

        public AboutPage()
        {
            this.InitializeComponent();
            LayoutRoot.DataContext = new AboutViewModel();
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }
    }
}
