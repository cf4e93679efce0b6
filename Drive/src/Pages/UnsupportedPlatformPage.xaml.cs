/*
 * Shown when the platform isn't supported. On arrival it picks a background image for the screen
 * resolution and shows a two-button message box that offers an update. The message box callback
 * maps the chosen button either to the application's store page or to ending the application. Any
 * navigation away from the page also ends the application.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Drive.Common.Assets.i18n;
using Drive.Common.Utils;
using Drive.FrameworkExtensions;
using Drive.Services;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Drive.Pages
{
    public partial class UnsupportedPlatformPage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedPlatformPage" /> class.
        /// </summary>
        public UnsupportedPlatformPage()
        {
            InitializeComponent();
        }

        #endregion

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Set appropriate background image
            string path;
            // Picks the resolution-specific splash image, falling back to the generic one when no
            // known resolution matches.
            if (ScreenResolutionHelper.Is720p)
            {
                path = "/SplashScreenImage.screen-720p.jpg";
            }
            else if (ScreenResolutionHelper.IsWvga)
            {
                path = "/SplashScreenImage.screen-WVGA.jpg";
            }
            else if (ScreenResolutionHelper.IsWxga)
            {
                path = "/SplashScreenImage.screen-WXGA.jpg";
            }
            else
            {
                path = "/SplashScreenImage.jpg";
            }
            BackgroundImage.Source =
                    new BitmapImage(new Uri(path, UriKind.Relative));

            // Show user a simple popup just after navigated to this page.
            string productName = ApplicationService.ProductName;
            string messageText = string.Format(StringResources.wplegal_blue_download, productName);
            string caption = string.Format(StringResources.wplegal_blue_new, productName);
            string[] buttons =
            {
                StringResources.wplegal_btn_update,
                StringResources.wplegal_btn_close
            };

            // Asynchronous: OnButtonClick runs when the box closes; the 0 puts focus on the first,
            // update, button.
            Guide.BeginShowMessageBox(caption, messageText, buttons, 0, MessageBoxIcon.None, OnButtonClick, null);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Terminating here means the page is never returned to; leaving it always ends the
            // app.
            Application.Current.Terminate(); 
        }

        private void OnButtonClick(IAsyncResult result)
        {
            // The button index follows the array order: 0 update, 1 close. A null result or any
            // other value matches no case and leaves the page as it is.
            int? button = Guide.EndShowMessageBox(result);
            switch (button)
            {
                case 0:
                    OpenMarketPlace();
                    break;
                case 1:
                    CloseApp();
                    break;
            }
        }

        private void OpenMarketPlace()
        {
            // Opens the store detail page for this application's own id, as application content.
            var marketplaceDetailTask =
                        new MarketplaceDetailTask { ContentIdentifier = ApplicationHelper.ApplicationId, ContentType = MarketplaceContentType.Applications };
            marketplaceDetailTask.Show();
        }

        private void CloseApp()
        {
            Application.Current.Terminate();   
        }
    }
}
