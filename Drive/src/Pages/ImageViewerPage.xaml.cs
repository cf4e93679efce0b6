using Drive.FrameworkExtensions;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace Drive.Pages
{
    /// <summary>
    /// Shows one image full screen: the ImageSource parameter names it, "isostore:/" for a file in isolated
    /// storage, otherwise a file of the application.
    /// </summary>
    public partial class ImageViewerPage : ApplicationPage
    {
        private const string ISOSTORE_PREFIX = "isostore:";

        public ImageViewerPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            string source;
            if (!NavigationContext.QueryString.TryGetValue("ImageSource", out source))
                return;

            if (source.StartsWith(ISOSTORE_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.OpenFile(source.Substring(ISOSTORE_PREFIX.Length), FileMode.Open, FileAccess.Read))
                {
                    var image = new BitmapImage();
                    image.SetSource(stream);
                    ViewedImage.Source = image;
                }
            }
            else
            {
                ViewedImage.Source = new BitmapImage(new Uri(source, UriKind.RelativeOrAbsolute));
            }
        }
    }
}
