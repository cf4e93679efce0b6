/*
 * Opens external privacy pages from the privacy page and asks the user to go online first when the
 * app is offline. Setup sets the title and hooks a click and a tap event. Each event passes its
 * navigation method to CheckOnlineAndProceed, which runs it at once or hands it to the page's
 * go-online dialog.
 */
namespace Drive.Presenters.Pages
{
    using System;
    using System.Windows;
    using Services;
    using Drive.Pages.Interfaces;
    using Services.Interfaces;
    using FrameworkExtensions;

    public class PrivacyPagePresenter : ApplicationPagePresenter
    {
        private IPrivacyPage privacyPage;
        private IAppSettingsService appSettings;

        public override void Setup(IPage page)
        {
            privacyPage = (IPrivacyPage)page;

            privacyPage.PageScrollableContainer.Title = ApplicationService.ProductNameCapital;
            privacyPage.PageScrollableContainer.TitleFlowDirection = FlowDirection.LeftToRight;

            privacyPage.PrivacyClick += OnPrivacyClicked;
            privacyPage.YourPrivacyTap += OnYourPrivacyTapped;
        }
        
        private void OnYourPrivacyTapped(object sender, EventArgs e)
        {
            CheckOnlineAndProceed(NavigateToYourPrivacyPage);
        }
        
        private void OnPrivacyClicked(object sender, EventArgs e)
        {
            CheckOnlineAndProceed(NavigateToPrivacyPage);
        }
        
        /// <summary>
        /// App settings are fetched on the first use because Setup does not set them. When offline,
        /// the page dialog receives the action and decides whether to run it.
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
                privacyPage.ShowGoOnlineDialog(proceedAction);
            }
            else
            {
                proceedAction.Invoke();
            }
        }

        private void NavigateToPrivacyPage()
        {
            OpenLink("https://legal.vendor.example/privacy/policy/");
        }

        private void NavigateToYourPrivacyPage()
        {
            OpenLink("https://legal.vendor.example/privacy/app/");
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
