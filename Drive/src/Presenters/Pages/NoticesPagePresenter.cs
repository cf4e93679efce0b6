/*
 * Opens external legal pages from the notices page and asks the user to go online first when the
 * app is offline. Setup sets the title and hooks the two click events. Each click passes its
 * navigation method to CheckOnlineAndProceed, which either runs it at once or hands it to the
 * page's go-online dialog.
 */
namespace Drive.Presenters.Pages
{
    using System;
    using System.Windows;
    using Services;
    using Drive.Pages.Interfaces;
    using Services.Interfaces;
    using FrameworkExtensions;

    public class NoticesPagePresenter : ApplicationPagePresenter
    {
        private INoticesPage noticesPage;
        private IAppSettingsService appSettings;

        public override void Setup(IPage page)
        {
            noticesPage = (INoticesPage)page;

            noticesPage.PageScrollableContainer.Title = ApplicationService.ProductNameCapital;
            noticesPage.PageScrollableContainer.TitleFlowDirection = FlowDirection.LeftToRight;

            noticesPage.OpenSourceClick += OnOpenSourceClicked;
            noticesPage.SuppliersClick += OnSuppliersClicked;
        }

        private void OnSuppliersClicked(object sender, EventArgs e)
        {
            CheckOnlineAndProceed(NavigateToSuppliersPage);
        }

        private void OnOpenSourceClicked(object sender, EventArgs e)
        {
            CheckOnlineAndProceed(NavigateToOpenSourcePage);
        }

        /// <summary>
        /// App settings are fetched on the first click because Setup does not set them. When online
        /// the action runs at once; when offline it goes to the page dialog, which decides whether
        /// to run it.
        /// </summary>
        private void CheckOnlineAndProceed(Action proceedAction)
        {
            if (appSettings == null)
            {
                appSettings = ApplicationContext.Services.AppSettings;
            }
            var isOnline = appSettings.Online;

            if (!isOnline)
            {
                noticesPage.ShowGoOnlineDialog(proceedAction);
            }
            else
            {
                proceedAction.Invoke();
            }
        }

        private void NavigateToSuppliersPage()
        {
            OpenLink("https://legal.vendor.example/terms/serviceterms/");
        }

        private void NavigateToOpenSourcePage()
        {
            OpenLink("https://legal.vendor.example/terms/opensourceterms/");
        }

        private void OpenLink(string uriString)
        {
            // The string must be an absolute URI; a malformed one makes the Uri constructor throw
            // UriFormatException.
            var uri = new Uri(uriString, UriKind.Absolute);
            FwUtils.OpenExternalLink(uri);
        }
    }
}
