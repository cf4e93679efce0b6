using Drive.FrameworkExtensions;
using Drive.Pages.MapOptions.Interfaces;
using System.Windows;

namespace Drive.Pages.MapOptions
{
    /// <summary>
    /// Offline maps: download maps or check for map updates (both open the phone's map tasks).
    /// </summary>
    public partial class ManageMapsPage : ApplicationPage, IManageMapsPage
    {
        public string PageTitle
        {
            set { pageTitle.Text = value; }
        }

        public event RoutedEventHandler DownloadMapsButtonClick
        {
            add { DownloadMapsButton.Click += value; }
            remove { DownloadMapsButton.Click -= value; }
        }

        public event RoutedEventHandler UpdateMapsButtonClick
        {
            add { UpdateMapsButton.Click += value; }
            remove { UpdateMapsButton.Click -= value; }
        }

        public ManageMapsPage()
        {
            InitializeComponent();
        }
    }
}
