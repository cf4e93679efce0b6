using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using CydeNo.OneWorld;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// Implements a page from which the user can download offline maps or
    /// check for map updates.
    /// </summary>
    public partial class ManageMapsPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/ManageMapsPage.xaml";

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageMapsPage"/> class.
        /// </summary>
        public ManageMapsPage()
        {
            this.InitializeComponent();
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
            // The handler removes itself, so it runs only once, after the first layout pass.
            this.LayoutUpdated += OnLayoutUpdated;
        }

        private void OnLayoutUpdated(object sender, System.EventArgs e)
        {
            this.LayoutUpdated -= OnLayoutUpdated;
            SystemTray.SetOpacity(this, 0.9999);
        }

        private void OnMapDownloadClicked(object sender, RoutedEventArgs e)
        {
            // These methods are CPU consuming operations, so there might be an exception
            // for System error. 
            // This is a bug in OS http://msdn.microsoft.com/en-us/library/hh969890(v=vs.105).aspx
            try
            {
                // The exception is swallowed, so a failed launch leaves the page unchanged with no
                // message.
                new MapDownloaderTask().Show();
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        private void OnMapUpdateClicked(object sender, RoutedEventArgs e)
        {
            // These methods are CPU consuming operations, so there might be an exception
            // for System error. 
            // This is a bug in OS http://msdn.microsoft.com/en-us/library/hh969890(v=vs.105).aspx
            try
            {
                // The exception is swallowed, so a failed launch leaves the page unchanged with no
                // message.
                new MapUpdaterTask().Show();
            }
            catch (System.InvalidOperationException)
            {
            }
        }
    }
}
