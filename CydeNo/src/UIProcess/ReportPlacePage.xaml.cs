using Microsoft.Phone.Controls;
using CydeNo.i18n;
using CydeNo.OneWorld;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// A page with instructions for reporting a place.
    /// </summary>
    public partial class ReportPlace : PhoneApplicationPage
    {
        /// <summary>
        /// Navigation address of this page.
        /// </summary>
        public const string PageUrl = "/CydeNo;component/UIProcess/ReportPlacePage.xaml";

        #region CONSTRUCTION
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReportPlace()
        {
            this.InitializeComponent();

            // Set after InitializeComponent, since LayoutRoot exists only once the XAML has
            // loaded; children inherit this direction.
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }
        #endregion // CONSTRUCTION

        #region LIFECYCLE
        /// <summary>
        /// Page lifecycle: navigated
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The instructions are rebuilt on every navigation, so the text follows the current
            // language resources; the resource string is expected to hold a {0} placeholder that
            // receives the maps website address.
            base.OnNavigatedTo(e);
            // WP7 - Localize string with variables   
            ReportInstructions.Text = string.Format(LocalizedResourceStrings.WPMAPS_APP_REPORTAPLACE_INSTRUCTIONS, Application.Current.Resources["AboutURL_MapsWeb"]);
        }
        #endregion // LIFECYCLE
    }
}
